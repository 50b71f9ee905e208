/*
 * Resolves a XAML markup key (Text) to a localized string from this assembly's embedded resources,
 * using the current culture when the value is requested.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler.Tools
{

    // utilisation
    // enter <Label Text="{extensions:Translate TextKey}" />

    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "MusicCastScheduler.Resources.AppResources";

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns null early, since GetString throws on a null name.
            if (Text == null) return null;
            // A new ResourceManager is built for each call, and an unknown key yields null.
            return new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly)
                .GetString(Text, CultureInfo.CurrentCulture);
        }

        public TranslateExtension()
        {
        }

    }
}
