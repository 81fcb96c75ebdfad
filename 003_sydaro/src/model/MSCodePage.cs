namespace sydaro.model
{
    /// <summary>
    /// MS Codepages that are supported by Windows.
    /// see:
    /// https://docs.microsoft.com/en-us/windows/win32/intl/code-page-identifiers?redirectedfrom=MSDN
    /// </summary>
    public static class MSCodePage
    {
        /// <summary>
        /// Each value is the numeric Windows code-page identifier, so a value can be cast directly
        /// to or from an int code page.
        /// </summary>
        public enum NAME
        {
            /// <summary>
            /// Marks an unknown or unset code page; it is not a real identifier.
            /// </summary>
            INVALID = -1,

            /// <summary>
            /// IBM EBCDIC (US-Canada)
            /// </summary>
            IBM_EBCDIC_US_Canada = 37,

            /// <summary>
            /// OEM United States
            /// </summary>
            OEM_United_States = 437,

            /// <summary>
            /// IBM EBCDIC (International)
            /// </summary>
            IBM_EBCDIC_International = 500,

            /// <summary>
            /// Arabic (ASMO 708)
            /// </summary>
            Arabic__ASMO_708_ = 708,

            /// <summary>
            /// OEM Multilingual Latin 1 (Western European, DOS)
            /// </summary>
            OEM_Multilingual_Latin_1__Western_European__DOS_ = 850,

            /// <summary>
            /// OEM Latin 2 (Central European, DOS)
            /// </summary>
            OEM_Latin_2__Central_European__DOS_ = 852,

            /// <summary>
            /// OEM Cyrillic (primarily Russian)
            /// </summary>
            OEM_Cyrillic__primarily_Russian_ = 855,

            /// <summary>
            /// OEM Turkish (Turkish, DOS)
            /// </summary>
            OEM_Turkish__Turkish__DOS_ = 857,

            /// <summary>
            /// OEM Multilingual Latin 1 + Euro symbol
            /// </summary>
            OEM_Multilingual_Latin_1___Euro_symbol = 858,

            /// <summary>
            /// OEM Portuguese (Portuguese, DOS)
            /// </summary>
            OEM_Portuguese__Portuguese__DOS_ = 860,

            /// <summary>
            /// OEM Icelandic (Icelandic, DOS)
            /// </summary>
            OEM_Icelandic__Icelandic__DOS_ = 861,

            /// <summary>
            /// OEM Hebrew (Hebrew, DOS)
            /// </summary>
            OEM_Hebrew__Hebrew__DOS_ = 862,

            /// <summary>
            /// OEM French Canadian (French Canadian, DOS)
            /// </summary>
            OEM_French_Canadian__French_Canadian__DOS_ = 863,

            /// <summary>
            /// OEM Arabic (864)
            /// </summary>
            OEM_Arabic__Arabic__864_ = 864,

            /// <summary>
            /// OEM Nordic (Nordic, DOS)
            /// </summary>
            OEM_Nordic__Nordic__DOS_ = 865,

            /// <summary>
            /// OEM Russian (Cyrillic, DOS)
            /// </summary>
            OEM_Russian__Cyrillic__DOS_ = 866,

            /// <summary>
            /// OEM Modern Greek (Greek, Modern, DOS)
            /// </summary>
            OEM_Modern_Greek__Greek__Modern__DOS_ = 869,

            /// <summary>
            /// IBM EBCDIC (Multilingual Latin 2)
            /// </summary>
            IBM_EBCDIC_Multilingual_ROECE__Latin_2___IBM_EBCDIC_Multilingual_Latin_2 = 870,

            /// <summary>
            /// ANSI/OEM Thai (ISO 8859-11) (Thai (Windows))
            /// </summary>
            ANSI_OEM_Thai__ISO_8859_11___Thai__Windows_ = 874,

            /// <summary>
            /// IBM EBCDIC (Greek, Modern)
            /// </summary>
            IBM_EBCDIC_Greek_Modern = 875,

            /// <summary>
            /// ANSI/OEM Japanese (Japanese, Shift-JIS)
            /// </summary>
            ANSI_OEM_Japanese__Japanese__Shift_JIS_ = 932,

            /// <summary>
            /// ANSI/OEM Simplified Chinese (PRC, Singapore)
            /// </summary>
            ANSI_OEM_Simplified_Chinese__PRC__Singapore___Chinese_Simplified__GB2312_ = 936,

            /// <summary>
            /// ANSI/OEM Korean (Unified Hangul Code)
            /// </summary>
            ANSI_OEM_Korean__Unified_Hangul_Code_ = 949,

            /// <summary>
            /// ANSI/OEM Traditional Chinese (Taiwan, Hong Kong SAR, PRC)
            /// </summary>
            ANSI_OEM_Traditional_Chinese__Taiwan__Hong_Kong_SAR__PRC___Chinese_Traditional__Big5_ = 950,

            /// <summary>
            /// IBM EBCDIC (Turkish, Latin-5)
            /// </summary>
            IBM_EBCDIC_Turkish__Latin_5_ = 1026,

            /// <summary>
            /// IBM EBCDIC (Latin-1, Open System)
            /// </summary>
            IBM_EBCDIC_Latin_1_Open_System = 1047,

            /// <summary>
            /// IBM EBCDIC (US-Canada) + Euro symbol (IBM EBCDIC (US-Canada + Euro)
            /// </summary>
            IBM_EBCDIC_US_Canada__037___Euro_symbol___IBM_EBCDIC__US_Canada_Euro_ = 1140,

            /// <summary>
            /// IBM EBCDIC (Germany) + Euro symbol (IBM EBCDIC (Germany + Euro)
            /// </summary>
            IBM_EBCDIC_Germany__20273___Euro_symbol___IBM_EBCDIC__Germany_Euro_ = 1141,

            /// <summary>
            /// IBM EBCDIC (Denmark-Norway) + Euro symbol (IBM EBCDIC (Denmark-Norway + Euro)
            /// </summary>
            IBM_EBCDIC_Denmark_Norway__20277___Euro_symbol___IBM_EBCDIC__Denmark_Norway_Euro_ = 1142,

            /// <summary>
            /// IBM EBCDIC (Finland-Sweden) + Euro symbol (IBM EBCDIC (Finland-Sweden + Euro)
            /// </summary>
            IBM_EBCDIC_Finland_Sweden__20278___Euro_symbol___IBM_EBCDIC__Finland_Sweden_Euro_ = 1143,

            /// <summary>
            /// IBM EBCDIC (Italy) + Euro symbol (IBM EBCDIC (Italy + Euro)
            /// </summary>
            IBM_EBCDIC_Italy__20280___Euro_symbol___IBM_EBCDIC__Italy_Euro_ = 1144,

            /// <summary>
            /// IBM EBCDIC (Latin America-Spain) + Euro symbol (IBM EBCDIC (Spain + Euro)
            /// </summary>
            IBM_EBCDIC_Latin_America_Spain__20284___Euro_symbol___IBM_EBCDIC__Spain_Euro_ = 1145,

            /// <summary>
            /// IBM EBCDIC (United Kingdom) + Euro symbol (IBM EBCDIC (UK + Euro)
            /// </summary>
            IBM_EBCDIC_United_Kingdom__20285___Euro_symbol___IBM_EBCDIC__UK_Euro_ = 1146,

            /// <summary>
            /// IBM EBCDIC (France) + Euro symbol (IBM EBCDIC (France + Euro)
            /// </summary>
            IBM_EBCDIC_France__20297___Euro_symbol___IBM_EBCDIC__France_Euro_ = 1147,

            /// <summary>
            /// IBM EBCDIC (International) + Euro symbol (IBM EBCDIC (International + Euro)
            /// </summary>
            IBM_EBCDIC_International__500___Euro_symbol___IBM_EBCDIC__International_Euro_ = 1148,

            /// <summary>
            /// IBM EBCDIC (Icelandic) + Euro symbol (IBM EBCDIC (Icelandic + Euro)
            /// </summary>
            IBM_EBCDIC_Icelandic__20871___Euro_symbol___IBM_EBCDIC__Icelandic_Euro_ = 1149,

            /// <summary>
            /// Unicode UTF-16, little endian byte order (BMP of ISO 10646); available only to managed applications
            /// </summary>
            Unicode_UTF_16__little_endian_byte_order__BMP_of_ISO_10646___available_only_to_managed_applications = 1200,

            /// <summary>
            /// Unicode UTF-16, big endian byte order; available only to managed applications
            /// </summary>
            Unicode_UTF_16__big_endian_byte_order__available_only_to_managed_applications = 1201,

            /// <summary>
            /// ANSI Central European; Central European (Windows)
            /// </summary>
            ANSI_Central_European__Central_European__Windows_ = 1250,

            /// <summary>
            /// ANSI Cyrillic; Cyrillic (Windows)
            /// </summary>
            ANSI_Cyrillic__Cyrillic__Windows_ = 1251,

            /// <summary>
            /// ANSI Latin 1; Western European (Windows)
            /// </summary>
            ANSI_Latin_1__Western_European__Windows_ = 1252,

            /// <summary>
            /// ANSI Greek; Greek (Windows)
            /// </summary>
            ANSI_Greek__Greek__Windows_ = 1253,

            /// <summary>
            /// ANSI Turkish; Turkish (Windows)
            /// </summary>
            ANSI_Turkish__Turkish__Windows_ = 1254,

            /// <summary>
            /// ANSI Hebrew; Hebrew (Windows)
            /// </summary>
            ANSI_Hebrew__Hebrew__Windows_ = 1255,

            /// <summary>
            /// ANSI Arabic; Arabic (Windows)
            /// </summary>
            ANSI_Arabic__Arabic__Windows_ = 1256,

            /// <summary>
            /// ANSI Baltic; Baltic (Windows)
            /// </summary>
            ANSI_Baltic__Baltic__Windows_ = 1257,

            /// <summary>
            /// ANSI/OEM Vietnamese; Vietnamese (Windows)
            /// </summary>
            ANSI_OEM_Vietnamese__Vietnamese__Windows_ = 1258,

            /// <summary>
            /// Mac Roman; Western European (Mac)
            /// </summary>
            MAC_Roman__Western_European__Mac_ = 10000,

            /// <summary>
            /// Iceland (Mac)
            /// </summary>
            Icelandic__Mac_ = 10079,

            /// <summary>
            /// Turkey (Mac)
            /// </summary>
            Turkish__Mac_ = 10081,

            /// <summary>
            /// Croatia (Mac)
            /// </summary>
            Croatian__Mac_ = 10082,

            /// <summary>
            /// Unicode UTF-32, little endian byte order; available only to managed applications
            /// </summary>
            Unicode_UTF_32__little_endian_byte_order__available_only_to_managed_applications = 12000,

            /// <summary>
            /// Unicode UTF-32, big endian byte order; available only to managed applications
            /// </summary>
            Unicode_UTF_32__big_endian_byte_order__available_only_to_managed_applications = 12001,

            /// <summary>
            /// US-ASCII (7-bit)
            /// </summary>
            US_ASCII__7_bit_ = 20127,

            /// <summary>
            /// IBM EBCDIC (Germany)
            /// </summary>
            IBM_EBCDIC_Germany = 20273,

            /// <summary>
            /// IBM EBCDIC (Denmark-Norway)
            /// </summary>
            IBM_EBCDIC_Denmark_Norway = 20277,

            /// <summary>
            /// IBM EBCDIC (Finland-Sweden)
            /// </summary>
            IBM_EBCDIC_Finland_Sweden = 20278,

            /// <summary>
            /// IBM EBCDIC (Italy)
            /// </summary>
            IBM_EBCDIC_Italy = 20280,

            /// <summary>
            /// IBM EBCDIC (Latin America-Spain)
            /// </summary>
            IBM_EBCDIC_Latin_America_Spain = 20284,

            /// <summary>
            /// IBM EBCDIC (United Kingdom)
            /// </summary>
            IBM_EBCDIC_United_Kingdom = 20285,

            /// <summary>
            /// IBM EBCDIC (Japanese katakana)
            /// </summary>
            IBM_EBCDIC_Japanese_Katakana_Extended = 20290,

            /// <summary>
            /// IBM EBCDIC (France)
            /// </summary>
            IBM_EBCDIC_France = 20297,

            /// <summary>
            /// IBM EBCDIC (Arabic)
            /// </summary>
            IBM_EBCDIC_Arabic = 20420,

            /// <summary>
            /// IBM EBCDIC (Hebrew)
            /// </summary>
            IBM_EBCDIC_Hebrew = 20424,

            /// <summary>
            /// Russian (KOI8-R); Cyrillic (KOI8-R)
            /// </summary>
            Russian__KOI8_R___Cyrillic__KOI8_R_ = 20866,

            /// <summary>
            /// IBM EBCDIC (Icelandic)
            /// </summary>
            IBM_EBCDIC_Icelandic = 20871,

            /// <summary>
            /// IBM EBCDIC (Cyrillic Serbian-Bulgarian)
            /// </summary>
            IBM_EBCDIC_Cyrillic_Serbian_Bulgarian = 21025,

            /// <summary>
            /// Ukrainian (KOI8-U); Cyrillic (KOI8-U)
            /// </summary>
            Ukrainian__KOI8_U___Cyrillic__KOI8_U_ = 21866,

            /// <summary>
            /// ISO 8859-1 Latin 1; Western European (ISO)
            /// </summary>
            ISO_8859_1_Latin_1__Western_European__ISO_ = 28591,

            /// <summary>
            /// ISO 8859-2 Central European; Central European (ISO)
            /// </summary>
            ISO_8859_2_Central_European__Central_European__ISO_ = 28592,

            /// <summary>
            /// ISO 8859-3 Latin 3
            /// </summary>
            ISO_8859_3_Latin_3 = 28593,

            /// <summary>
            /// ISO 8859-4 Baltic
            /// </summary>
            ISO_8859_4_Baltic = 28594,

            /// <summary>
            /// ISO 8859-5 Cyrillic
            /// </summary>
            ISO_8859_5_Cyrillic = 28595,

            /// <summary>
            /// ISO 8859-6 Arabic
            /// </summary>
            ISO_8859_6_Arabic = 28596,

            /// <summary>
            /// ISO 8859-7 Greek
            /// </summary>
            ISO_8859_7_Greek = 28597,

            /// <summary>
            /// ISO 8859-8 Hebrew; Hebrew (ISO-Visual)
            /// </summary>
            ISO_8859_8_Hebrew__Hebrew__ISO_Visual_ = 28598,

            /// <summary>
            /// ISO 8859-9 Turkish
            /// </summary>
            ISO_8859_9_Turkish = 28599,

            /// <summary>
            /// ISO 8859-15 Latin 9
            /// </summary>
            ISO_8859_15_Latin_9 = 28605,

            /// <summary>
            /// ISO 8859-8 Hebrew; Hebrew (ISO-Logical)
            /// </summary>
            ISO_8859_8_Hebrew__Hebrew__ISO_Logical_ = 38598,

            /// <summary>
            /// ISO 2022 Japanese with no halfwidth Katakana; Japanese (JIS)
            /// </summary>
            ISO_2022_Japanese_with_no_halfwidth_Katakana__Japanese__JIS_ = 50220,

            /// <summary>
            /// ISO 2022 Japanese with halfwidth Katakana; Japanese (JIS-Allow 1 byte Kana)
            /// </summary>
            ISO_2022_Japanese_with_halfwidth_Katakana__Japanese__JIS_Allow_1_byte_Kana_ = 50221,

            /// <summary>
            /// ISO 2022 Japanese JIS X 0201-1989; Japanese (JIS-Allow 1 byte Kana - SO/SI)
            /// </summary>
            ISO_2022_Japanese_JIS_X_0201_1989__Japanese__JIS_Allow_1_byte_Kana___SO_SI_ = 50222,

            /// <summary>
            /// EUC Japanese
            /// </summary>
            EUC_Japanese = 51932,

            /// <summary>
            /// EUC Korean
            /// </summary>
            EUC_Korean = 51949,

            /// <summary>
            /// Windows XP and later: GB18030 Simplified Chinese (4 byte); Chinese Simplified (GB18030)
            /// </summary>
            Windows_XP_and_later__GB18030_Simplified_Chinese__4_byte___Chinese_Simplified__GB18030_ = 54936,

            /// <summary>
            /// ISCII Devanagari
            /// </summary>
            ISCII_Devanagari = 57002,

            /// <summary>
            /// ISCII Bengali
            /// </summary>
            ISCII_Bangla = 57003,

            /// <summary>
            /// ISCII Tamil
            /// </summary>
            ISCII_Tamil = 57004,

            /// <summary>
            /// ISCII Telugu
            /// </summary>
            ISCII_Telugu = 57005,

            /// <summary>
            /// ISCII Assamese
            /// </summary>
            ISCII_Assamese = 57006,

            /// <summary>
            /// ISCII Oriya
            /// </summary>
            ISCII_Odia = 57007,

            /// <summary>
            /// ISCII Kannada
            /// </summary>
            ISCII_Kannada = 57008,

            /// <summary>
            /// ISCII Malayalam
            /// </summary>
            ISCII_Malayalam = 57009,

            /// <summary>
            /// ISCII Gujarati
            /// </summary>
            ISCII_Gujarati = 57010,

            /// <summary>
            /// ISCII Punjabi
            /// </summary>
            ISCII_Punjabi = 57011,

            /// <summary>
            /// Unicode (UTF-7)
            /// </summary>
            Unicode__UTF_7_ = 65000,

            /// <summary>
            /// Unicode (UTF-8)
            /// </summary>
            Unicode__UTF_8_ = 65001
        }


    }
}
