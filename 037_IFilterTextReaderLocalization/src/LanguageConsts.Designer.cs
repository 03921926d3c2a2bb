namespace IFilterTextReader.Localization {
    /// <summary>
    ///   فئة موارد ذات أنواع محددة للبحث عن السلاسل المترجمة وما إلى ذلك.
    /// </summary>
    // StronglyTypedResourceBuilder تم إنشاء هذه الفئة تلقائيًا بواسطة الفئة
    // بواسطة أداة مثل ResGen أو Visual Studio.
    // لإضافة أو إزالة اسم عضو، قم بتحرير ملف .ResX الخاص بك ثم أعد تشغيل ResGen
    // بالخيار /str، أو أعد بناء مشروع VS الخاص بك.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LanguageConsts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LanguageConsts() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IFilterTextReader.Localization.LanguageConsts", typeof(LanguageConsts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string _000214A1_0000_0000_C000_000000000046_9 {
            get {
                return ResourceManager.GetString("_000214A1_0000_0000_C000_000000000046_9", resourceCulture);
            }
        }
        
        internal static string _0B63E350_9CCC_11D0_BCDB_00805FCCCE04_4 {
            get {
                return ResourceManager.GetString("_0B63E350_9CCC_11D0_BCDB_00805FCCCE04_4", resourceCulture);
            }
        }
        
        internal static string _0B63E350_9CCC_11D0_BCDB_00805FCCCE04_5 {
            get {
                return ResourceManager.GetString("_0B63E350_9CCC_11D0_BCDB_00805FCCCE04_5", resourceCulture);
            }
        }
        
        internal static string _0CEF7D53_FA64_11D1_A203_0000F81FEDEE_3 {
            get {
                return ResourceManager.GetString("_0CEF7D53_FA64_11D1_A203_0000F81FEDEE_3", resourceCulture);
            }
        }
        
        internal static string _0CEF7D53_FA64_11D1_A203_0000F81FEDEE_4 {
            get {
                return ResourceManager.GetString("_0CEF7D53_FA64_11D1_A203_0000F81FEDEE_4", resourceCulture);
            }
        }
        
        internal static string _0CEF7D53_FA64_11D1_A203_0000F81FEDEE_7 {
            get {
                return ResourceManager.GetString("_0CEF7D53_FA64_11D1_A203_0000F81FEDEE_7", resourceCulture);
            }
        }
        
        internal static string _0CEF7D53_FA64_11D1_A203_0000F81FEDEE_8 {
            get {
                return ResourceManager.GetString("_0CEF7D53_FA64_11D1_A203_0000F81FEDEE_8", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_18248 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_18248", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_18258 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_18258", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_259 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_259", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_271 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_271", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_272 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_272", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_274 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_274", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_33434 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_33434", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_33437 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_33437", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_34850 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_34850", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_34855 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_34855", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_36867 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_36867", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37377 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37377", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37378 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37378", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37380 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37380", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37382 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37382", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37383 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37383", resourceCulture);
            }
        }
        
        internal static string _14B81DA1_0135_4D31_96D9_6CBFC9671A99_37386 {
            get {
                return ResourceManager.GetString("_14B81DA1_0135_4D31_96D9_6CBFC9671A99_37386", resourceCulture);
            }
        }
        
        internal static string _1E3EE840_BC2B_476C_8237_2ACD1A839B22_3 {
            get {
                return ResourceManager.GetString("_1E3EE840_BC2B_476C_8237_2ACD1A839B22_3", resourceCulture);
            }
        }
        
        internal static string _28636AA6_953D_11D2_B5D6_00C04FD918D0_11 {
            get {
                return ResourceManager.GetString("_28636AA6_953D_11D2_B5D6_00C04FD918D0_11", resourceCulture);
            }
        }
        
        internal static string _28636AA6_953D_11D2_B5D6_00C04FD918D0_12 {
            get {
                return ResourceManager.GetString("_28636AA6_953D_11D2_B5D6_00C04FD918D0_12", resourceCulture);
            }
        }
        
        internal static string _28636AA6_953D_11D2_B5D6_00C04FD918D0_14 {
            get {
                return ResourceManager.GetString("_28636AA6_953D_11D2_B5D6_00C04FD918D0_14", resourceCulture);
            }
        }
        
        internal static string _28636AA6_953D_11D2_B5D6_00C04FD918D0_5 {
            get {
                return ResourceManager.GetString("_28636AA6_953D_11D2_B5D6_00C04FD918D0_5", resourceCulture);
            }
        }
        
        internal static string _2C53C813_FB63_4E22_A1AB_0B331CA1E273_100 {
            get {
                return ResourceManager.GetString("_2C53C813_FB63_4E22_A1AB_0B331CA1E273_100", resourceCulture);
            }
        }
        
        internal static string _2CBAA8F5_D81F_47CA_B17A_F8D822300131_100 {
            get {
                return ResourceManager.GetString("_2CBAA8F5_D81F_47CA_B17A_F8D822300131_100", resourceCulture);
            }
        }
        
        internal static string _2D152B40_CA39_40DB_B2CC_573725B2FEC5_100 {
            get {
                return ResourceManager.GetString("_2D152B40_CA39_40DB_B2CC_573725B2FEC5_100", resourceCulture);
            }
        }
        
        internal static string _2E4B640D_5019_46D8_8881_55414CC5CAA0_100 {
            get {
                return ResourceManager.GetString("_2E4B640D_5019_46D8_8881_55414CC5CAA0_100", resourceCulture);
            }
        }
        
        internal static string _43F8D7B7_A444_4F87_9383_52271C9B915C_100 {
            get {
                return ResourceManager.GetString("_43F8D7B7_A444_4F87_9383_52271C9B915C_100", resourceCulture);
            }
        }
        
        internal static string _4684FE97_8765_4842_9C13_F006447B178C_100 {
            get {
                return ResourceManager.GetString("_4684FE97_8765_4842_9C13_F006447B178C_100", resourceCulture);
            }
        }
        
        internal static string _49237325_A95A_4F67_B211_816B2D45D2E0_100 {
            get {
                return ResourceManager.GetString("_49237325_A95A_4F67_B211_816B2D45D2E0_100", resourceCulture);
            }
        }
        
        internal static string _49691C90_7E17_101A_A91C_08002B2ECDA9_3 {
            get {
                return ResourceManager.GetString("_49691C90_7E17_101A_A91C_08002B2ECDA9_3", resourceCulture);
            }
        }
        
        internal static string _49691C90_7E17_101A_A91C_08002B2ECDA9_9 {
            get {
                return ResourceManager.GetString("_49691C90_7E17_101A_A91C_08002B2ECDA9_9", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_100 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_100", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_11 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_11", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_12 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_12", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_13 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_13", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_2 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_2", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_35 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_35", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_36 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_36", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_37 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_37", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_38 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_38", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_39 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_39", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_4 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_4", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_5 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_5", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_7 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_7", resourceCulture);
            }
        }
        
        internal static string _56A3372E_CE9C_11D2_9F0E_006097C686F6_8 {
            get {
                return ResourceManager.GetString("_56A3372E_CE9C_11D2_9F0E_006097C686F6_8", resourceCulture);
            }
        }
        
        internal static string _5CBF2787_48CF_4208_B90E_EE5E5D420294_23 {
            get {
                return ResourceManager.GetString("_5CBF2787_48CF_4208_B90E_EE5E5D420294_23", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_12 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_12", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_13 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_13", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_3 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_3", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_4 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_4", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_5 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_5", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_6 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_6", resourceCulture);
            }
        }
        
        internal static string _6444048F_4C8B_11D1_8B70_080036B11A03_7 {
            get {
                return ResourceManager.GetString("_6444048F_4C8B_11D1_8B70_080036B11A03_7", resourceCulture);
            }
        }
        
        internal static string _64440490_4C8B_11D1_8B70_080036B11A03_3 {
            get {
                return ResourceManager.GetString("_64440490_4C8B_11D1_8B70_080036B11A03_3", resourceCulture);
            }
        }
        
        internal static string _64440490_4C8B_11D1_8B70_080036B11A03_4 {
            get {
                return ResourceManager.GetString("_64440490_4C8B_11D1_8B70_080036B11A03_4", resourceCulture);
            }
        }
        
        internal static string _64440490_4C8B_11D1_8B70_080036B11A03_5 {
            get {
                return ResourceManager.GetString("_64440490_4C8B_11D1_8B70_080036B11A03_5", resourceCulture);
            }
        }
        
        internal static string _64440490_4C8B_11D1_8B70_080036B11A03_7 {
            get {
                return ResourceManager.GetString("_64440490_4C8B_11D1_8B70_080036B11A03_7", resourceCulture);
            }
        }
        
        internal static string _64440490_4C8B_11D1_8B70_080036B11A03_8 {
            get {
                return ResourceManager.GetString("_64440490_4C8B_11D1_8B70_080036B11A03_8", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_10 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_10", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_3 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_3", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_4 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_4", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_42 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_42", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_43 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_43", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_44 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_44", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_45 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_45", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_6 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_6", resourceCulture);
            }
        }
        
        internal static string _64440491_4C8B_11D1_8B70_080036B11A03_8 {
            get {
                return ResourceManager.GetString("_64440491_4C8B_11D1_8B70_080036B11A03_8", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_11 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_11", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_19 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_19", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_20 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_20", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_21 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_21", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_22 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_22", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_23 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_23", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_27 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_27", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_28 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_28", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_30 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_30", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_36 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_36", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_39 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_39", resourceCulture);
            }
        }
        
        internal static string _64440492_4C8B_11D1_8B70_080036B11A03_9 {
            get {
                return ResourceManager.GetString("_64440492_4C8B_11D1_8B70_080036B11A03_9", resourceCulture);
            }
        }
        
        internal static string _6D217F6D_3F6A_4825_B470_5F03CA2FBE9B_100 {
            get {
                return ResourceManager.GetString("_6D217F6D_3F6A_4825_B470_5F03CA2FBE9B_100", resourceCulture);
            }
        }
        
        internal static string _6D24888F_4718_4BDA_AFED_EA0FB4386CD8_100 {
            get {
                return ResourceManager.GetString("_6D24888F_4718_4BDA_AFED_EA0FB4386CD8_100", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_12 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_12", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_13 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_13", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_17 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_17", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_18 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_18", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_2 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_2", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_3 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_3", resourceCulture);
            }
        }
        
        internal static string _6D748DE2_8D38_4CC3_AC60_F009B057C557_7 {
            get {
                return ResourceManager.GetString("_6D748DE2_8D38_4CC3_AC60_F009B057C557_7", resourceCulture);
            }
        }
        
        internal static string _72FAB781_ACDA_43E5_B155_B2434F85E678_100 {
            get {
                return ResourceManager.GetString("_72FAB781_ACDA_43E5_B155_B2434F85E678_100", resourceCulture);
            }
        }
        
        internal static string _841E4F90_FF59_4D16_8947_E81BBFFAB36D_16 {
            get {
                return ResourceManager.GetString("_841E4F90_FF59_4D16_8947_E81BBFFAB36D_16", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_class {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_class", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_component {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_component", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_const {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_const", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_def {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_def", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_delegate {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_delegate", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_enum {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_enum", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_event {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_event", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_field {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_field", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_func {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_func", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_interface {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_interface", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_project {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_project", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_property {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_property", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_solution {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_solution", resourceCulture);
            }
        }
        
        internal static string _8DEE0300_16C2_101B_B121_08002B2ECDA9_struct {
            get {
                return ResourceManager.GetString("_8DEE0300_16C2_101B_B121_08002B2ECDA9_struct", resourceCulture);
            }
        }
        
        internal static string _90E5E14E_648B_4826_B2AA_ACAF790E3513_10 {
            get {
                return ResourceManager.GetString("_90E5E14E_648B_4826_B2AA_ACAF790E3513_10", resourceCulture);
            }
        }
        
        internal static string _9B174B34_40FF_11D2_A27E_00C04FC30871_4 {
            get {
                return ResourceManager.GetString("_9B174B34_40FF_11D2_A27E_00C04FC30871_4", resourceCulture);
            }
        }
        
        internal static string _A0E74609_B84D_4F49_B860_462BD9971F98_100 {
            get {
                return ResourceManager.GetString("_A0E74609_B84D_4F49_B860_462BD9971F98_100", resourceCulture);
            }
        }
        
        internal static string _A5477F61_7A82_4ECA_9DDE_98B69B2479B3_100 {
            get {
                return ResourceManager.GetString("_A5477F61_7A82_4ECA_9DDE_98B69B2479B3_100", resourceCulture);
            }
        }
        
        internal static string _A94688B6_7D9F_4570_A648_E3DFC0AB2B3F_100 {
            get {
                return ResourceManager.GetString("_A94688B6_7D9F_4570_A648_E3DFC0AB2B3F_100", resourceCulture);
            }
        }
        
        internal static string _AEAC19E4_89AE_4508_B9B7_BB867ABEE2ED_2 {
            get {
                return ResourceManager.GetString("_AEAC19E4_89AE_4508_B9B7_BB867ABEE2ED_2", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_10 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_10", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_12 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_12", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_13 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_13", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_14 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_14", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_15 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_15", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_16 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_16", resourceCulture);
            }
        }
        
        internal static string _B725F130_47EF_101A_A5F1_02608C9EEBAC_20 {
            get {
                return ResourceManager.GetString("_B725F130_47EF_101A_A5F1_02608C9EEBAC_20", resourceCulture);
            }
        }
        
        internal static string _B9B4B3FC_2B51_4A42_B5D8_324146AFCF25_2 {
            get {
                return ResourceManager.GetString("_B9B4B3FC_2B51_4A42_B5D8_324146AFCF25_2", resourceCulture);
            }
        }
        
        internal static string _D0A04F0A_462A_48A4_BB2F_3706E88DBD7D_100 {
            get {
                return ResourceManager.GetString("_D0A04F0A_462A_48A4_BB2F_3706E88DBD7D_100", resourceCulture);
            }
        }
        
        internal static string _D35F743A_EB2E_47F2_A286_844132CB1427_100 {
            get {
                return ResourceManager.GetString("_D35F743A_EB2E_47F2_A286_844132CB1427_100", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_10 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_10", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_11 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_11", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_12 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_12", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_13 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_13", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_14 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_14", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_15 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_15", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_16 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_16", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_17 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_17", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_18 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_18", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_19 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_19", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_2 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_2", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_22 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_22", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_23 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_23", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_26 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_26", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_27 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_27", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_28 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_28", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_29 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_29", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_3 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_3", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_5 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_5", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_6 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_6", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_7 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_7", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_8 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_8", resourceCulture);
            }
        }
        
        internal static string _D5CDD502_2E9C_101B_9397_08002B2CF9AE_9 {
            get {
                return ResourceManager.GetString("_D5CDD502_2E9C_101B_9397_08002B2CF9AE_9", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE__PID_HLINKS {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE__PID_HLINKS", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE__SHAREDFILEINDEX {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE__SHAREDFILEINDEX", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE__SOURCEURL {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE__SOURCEURL", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Anniversary {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Anniversary", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_AssistantName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_AssistantName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_AssistantTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_AssistantTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_AttachmentNames {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_AttachmentNames", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BccAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BccAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BccName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BccName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Birthday {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Birthday", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressCity {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressCity", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressCountry {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressCountry", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressPostalCode {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressPostalCode", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressPostOfficeBox {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressPostOfficeBox", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressState {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressState", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressStreet {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessAddressStreet", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessFaxNumber {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_BusinessFaxNumber", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CallbackTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CallbackTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CarTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CarTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CcAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CcAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CcName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CcName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Children {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Children", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CompanyMainTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CompanyMainTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_ContainerHash {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_ContainerHash", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CONTENTTYPE {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CONTENTTYPE", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_CONTENTTYPEID {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_CONTENTTYPEID", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_ConversationID {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_ConversationID", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_DateTaken {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_DateTaken", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_DisplayFolder {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_DisplayFolder", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_DocTitlePrefix {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_DocTitlePrefix", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_DueDate {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_DueDate", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Duration {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Duration", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_EmailAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_EmailAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_EmailName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_EmailName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_EndDate {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_EndDate", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FileExt {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FileExt", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FileExtDesc {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FileExtDesc", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FirstName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FirstName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FlagText {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FlagText", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FolderName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FolderName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FromAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FromAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FromName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FromName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FullName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FullName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_FwdRply {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_FwdRply", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Gender {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Gender", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HasAttach {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HasAttach", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Hobby {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Hobby", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressCity {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressCity", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressCountry {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressCountry", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressPostalCode {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressPostalCode", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressState {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressState", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressStreet {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeAddressStreet", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeFaxNumber {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeFaxNumber", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_HomeTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Identity {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Identity", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IMAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IMAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Importance {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Importance", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsAttachment {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsAttachment", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsDeleted {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsDeleted", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsFlagged {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsFlagged", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsFlaggedCompleted {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsFlaggedCompleted", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsIncomplete {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsIncomplete", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsRead {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsRead", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsRecurring {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_IsRecurring", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_JobTitle {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_JobTitle", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_LastName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_LastName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_LastViewed {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_LastViewed", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Location {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Location", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_MiddleName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_MiddleName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_MobileTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_MobileTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_NickName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_NickName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Office {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Office", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_OfficeTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_OfficeTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PagerTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PagerTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_People {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_People", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PerceivedType {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PerceivedType", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PerceivedTypeName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PerceivedTypeName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PersonalTitle {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PersonalTitle", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PrimaryDate {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PrimaryDate", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_PrimaryTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_PrimaryTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Profession {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Profession", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_ReceivedDate {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_ReceivedDate", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Spouse {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Spouse", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_StartDate {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_StartDate", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Store {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Store", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_Suffix {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_Suffix", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_TaskStatus {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_TaskStatus", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_TelexNumber {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_TelexNumber", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_ToAddress {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_ToAddress", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_ToName {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_ToName", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_TTYTDDTelephone {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_TTYTDDTelephone", resourceCulture);
            }
        }
        
        internal static string _D5CDD505_2E9C_101B_9397_08002B2CF9AE_WebPage {
            get {
                return ResourceManager.GetString("_D5CDD505_2E9C_101B_9397_08002B2CF9AE_WebPage", resourceCulture);
            }
        }
        
        internal static string _DE41CC29_6971_4290_B472_F59F2E2F31E2_100 {
            get {
                return ResourceManager.GetString("_DE41CC29_6971_4290_B472_F59F2E2F31E2_100", resourceCulture);
            }
        }
        
        internal static string _E08805C8_E395_40DF_80D2_54F0D6C43154_100 {
            get {
                return ResourceManager.GetString("_E08805C8_E395_40DF_80D2_54F0D6C43154_100", resourceCulture);
            }
        }
        
        internal static string _E1277516_2B5F_4869_89B1_2E585BD38B7A_100 {
            get {
                return ResourceManager.GetString("_E1277516_2B5F_4869_89B1_2E585BD38B7A_100", resourceCulture);
            }
        }
        
        internal static string _E3E0584C_B788_4A5A_BB20_7F5A44C9ACDD_6 {
            get {
                return ResourceManager.GetString("_E3E0584C_B788_4A5A_BB20_7F5A44C9ACDD_6", resourceCulture);
            }
        }
        
        internal static string _E4F10A3C_49E6_405D_8288_A23BD4EEAA6C_100 {
            get {
                return ResourceManager.GetString("_E4F10A3C_49E6_405D_8288_A23BD4EEAA6C_100", resourceCulture);
            }
        }
        
        internal static string _E6DDCAF7_29C5_4F0A_9A68_D19412EC7090_100 {
            get {
                return ResourceManager.GetString("_E6DDCAF7_29C5_4F0A_9A68_D19412EC7090_100", resourceCulture);
            }
        }
        
        internal static string _E8309B6E_084C_49B4_B1FC_90A80331B638_100 {
            get {
                return ResourceManager.GetString("_E8309B6E_084C_49B4_B1FC_90A80331B638_100", resourceCulture);
            }
        }
        
        internal static string _EE3D3D8A_5381_4CFA_B13B_AAF66B5F4EC9_100 {
            get {
                return ResourceManager.GetString("_EE3D3D8A_5381_4CFA_B13B_AAF66B5F4EC9_100", resourceCulture);
            }
        }
        
        internal static string _EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_100 {
            get {
                return ResourceManager.GetString("_EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_100", resourceCulture);
            }
        }
        
        internal static string _EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_200 {
            get {
                return ResourceManager.GetString("_EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_200", resourceCulture);
            }
        }
        
        internal static string _EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_300 {
            get {
                return ResourceManager.GetString("_EF884C5B_2BFE_41BB_AAE5_76EEDF4F9902_300", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_10 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_10", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_11 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_11", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_12 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_12", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_13 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_13", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_14 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_14", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_15 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_15", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_16 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_16", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_18 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_18", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_19 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_19", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_2 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_2", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_3 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_3", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_4 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_4", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_5 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_5", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_6 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_6", resourceCulture);
            }
        }
        
        internal static string _F29F85E0_4FF9_1068_AB91_08002B27B3D9_8 {
            get {
                return ResourceManager.GetString("_F29F85E0_4FF9_1068_AB91_08002B27B3D9_8", resourceCulture);
            }
        }
        
        internal static string _F334115E_DA1B_4509_9B3D_119504DC7ABB_15 {
            get {
                return ResourceManager.GetString("_F334115E_DA1B_4509_9B3D_119504DC7ABB_15", resourceCulture);
            }
        }
        
        internal static string _F7DB74B4_4287_4103_AFBA_F1B13DCD75CF_100 {
            get {
                return ResourceManager.GetString("_F7DB74B4_4287_4103_AFBA_F1B13DCD75CF_100", resourceCulture);
            }
        }
        
        internal static string _F85BF840_A925_4BC2_B0C4_8E36B598679E_100 {
            get {
                return ResourceManager.GetString("_F85BF840_A925_4BC2_B0C4_8E36B598679E_100", resourceCulture);
            }
        }
        
        internal static string _FD122953_FA93_4EF7_92C3_04C946B2F7C8_100 {
            get {
                return ResourceManager.GetString("_FD122953_FA93_4EF7_92C3_04C946B2F7C8_100", resourceCulture);
            }
        }
    }
}
