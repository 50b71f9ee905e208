#pragma warning disable 1591

namespace MusicCastScheduler.Droid.Base {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource {
        
        public partial class Mipmap {
            
            // aapt resource value: 0x7f0d0000
            public static int icon = 2131558400;
            
            static Mipmap() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Mipmap() {
            }
        }
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }

        /// <summary>
        ///  Resource constants
        /// </summary>
        public partial class Xml {
            // aapt resource value: 0x7f100000
            public static int image_share_filepaths = 2131755008;
            
            // aapt resource value: 0x7f100001
            public static int xamarin_essentials_fileprovider_file_paths = 2131755009;
            
            static Xml() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
