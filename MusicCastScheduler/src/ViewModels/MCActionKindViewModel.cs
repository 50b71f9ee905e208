/*
 * Presents one MCActionKind as a checkbox over a shared list of kinds. Checked reads and edits
 * that list directly, so one instance per kind built on the same list edits the model in place.
 */
using System;
using System.Collections.Generic;

using Loft.Tools.General;

using MusicCastScheduler.Models;

using MusicCastScheduler.Tools;

namespace MusicCastScheduler.ViewModels
{
    public class MCActionKindViewModel
    {
        private List<MCActionKind> _modelKinds;
        public MCActionKind Kind { get; private set; }
        /// <summary>
        /// Strips "NetworkUsb" from the enum name before ToPretty formats it.
        /// </summary>
        public string Text { get => Kind.ToString().Replace("NetworkUsb", "").ToPretty(); }

        public bool Checked
        {
            get => _modelKinds.Contains(Kind);
            set
            {
                if (value)
                {
                    // The check keeps each kind in the list at most once; unchecking removes only
                    // the first occurrence.
                    if (!_modelKinds.Contains(Kind))
                        _modelKinds.Add(Kind);
                }
                else
                {
                    _modelKinds.Remove(Kind);
                }
            }
        }

        public MCActionKindViewModel(List<MCActionKind> kinds, MCActionKind kind)
        {
            _modelKinds = kinds.ThrowIfNull(nameof(kinds));
            Kind = kind;
        }
    }
}
