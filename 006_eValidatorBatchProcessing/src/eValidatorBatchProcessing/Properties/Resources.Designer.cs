namespace eValidatorBatchProcessing.Properties {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    ResourceManager temp = new ResourceManager("eValidatorBatchProcessing.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static Bitmap GetBitmap(string name) {
            return (Bitmap)ResourceManager.GetObject(name, resourceCulture);
        }

        private static Icon GetIcon(string name) {
            return (Icon)ResourceManager.GetObject(name, resourceCulture);
        }

        internal static byte[] convert2bmp {
            get { return (byte[])ResourceManager.GetObject("convert2bmp", resourceCulture); }
        }

        internal static Bitmap environment { get { return GetBitmap("environment"); } }

        internal static Icon eValidator { get { return GetIcon("eValidator"); } }

        internal static Icon eValidator64 { get { return GetIcon("eValidator64"); } }

        internal static Icon eValidatorSmaller { get { return GetIcon("eValidatorSmaller"); } }

        internal static Bitmap flag_australia { get { return GetBitmap("flag_australia"); } }

        internal static Bitmap flag_austria { get { return GetBitmap("flag_austria"); } }

        internal static Bitmap flag_bosnia_and_herzegovina { get { return GetBitmap("flag_bosnia_and_herzegovina"); } }

        internal static Bitmap flag_canada { get { return GetBitmap("flag_canada"); } }

        internal static Bitmap flag_china { get { return GetBitmap("flag_china"); } }

        internal static Bitmap flag_ecowas { get { return GetBitmap("flag_ecowas"); } }

        internal static Bitmap flag_egypt { get { return GetBitmap("flag_egypt"); } }

        internal static Bitmap flag_eu { get { return GetBitmap("flag_eu"); } }

        internal static Bitmap flag_gcc { get { return GetBitmap("flag_gcc"); } }

        internal static Bitmap flag_germany { get { return GetBitmap("flag_germany"); } }

        internal static Bitmap flag_india { get { return GetBitmap("flag_india"); } }

        internal static Bitmap flag_israel { get { return GetBitmap("flag_israel"); } }

        internal static Bitmap flag_japan { get { return GetBitmap("flag_japan"); } }

        internal static Bitmap flag_jordan { get { return GetBitmap("flag_jordan"); } }

        internal static Bitmap flag_new_zealand { get { return GetBitmap("flag_new_zealand"); } }

        internal static Bitmap flag_pdf { get { return GetBitmap("flag_pdf"); } }

        internal static Bitmap flag_saudi_arabia { get { return GetBitmap("flag_saudi_arabia"); } }

        internal static Bitmap flag_singapore { get { return GetBitmap("flag_singapore"); } }

        internal static Bitmap flag_south_africa { get { return GetBitmap("flag_south_africa"); } }

        internal static Bitmap flag_south_korea { get { return GetBitmap("flag_south_korea"); } }

        internal static Bitmap flag_switzerland { get { return GetBitmap("flag_switzerland"); } }

        internal static Bitmap flag_taiwan { get { return GetBitmap("flag_taiwan"); } }

        internal static Bitmap flag_thailand { get { return GetBitmap("flag_thailand"); } }

        internal static Bitmap flag_turkey { get { return GetBitmap("flag_turkey"); } }

        internal static Bitmap flag_usa { get { return GetBitmap("flag_usa"); } }

        internal static Bitmap flag_vietnam { get { return GetBitmap("flag_vietnam"); } }

        internal static Icon Folder { get { return GetIcon("Folder"); } }

        internal static Bitmap navigate_check { get { return GetBitmap("navigate_check"); } }

        internal static Bitmap notselectedLanguage { get { return GetBitmap("notselectedLanguage"); } }

        internal static Bitmap splashscreen_ZALVAVIA { get { return GetBitmap("splashscreen_ZALVAVIA"); } }

        internal static Bitmap start16 { get { return GetBitmap("start16"); } }

        internal static Bitmap start32 { get { return GetBitmap("start32"); } }

        internal static Bitmap stop16 { get { return GetBitmap("stop16"); } }

        internal static Bitmap stop32 { get { return GetBitmap("stop32"); } }
    }
}
