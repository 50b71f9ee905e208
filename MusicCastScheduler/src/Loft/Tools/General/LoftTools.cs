/*
 * Shared delegate and small option enums for the Loft tools namespace.
 */
using System;
using Loft.Tools.General;

namespace Loft.Tools.General
{
    /// <summary>
    /// Callers report a status line, with success defaulting to true and no exception.
    /// </summary>
    public delegate void OperationStatusDelegate(string status,
        bool success = true, Exception exception = null);

    public enum ZeroFlag { Include, Exclude }
    public enum MatchCase { CaseSensitive, CaseInsensitive }
    public enum TypeCategory { Simple, Class }
}
