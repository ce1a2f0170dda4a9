using System.Windows.Forms;

namespace Tvt.XmlPackageProcessor
{
    public enum Brand
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid Brand value.
        /// </summary>
        All = 1,
        Think,
        EvritraNotebook,
        Lenovodesktop,
        ThirdParty
    }

    public enum DeviceType
    {
        SMAPI = 0,
        SMBIOS,
        WWAN
    }

    public enum SeverityType
    {
        /// <summary>
        /// Extra and Offer are pinned to 9 and 10; the others are 0 to 3. Stored or parsed values
        /// depend on these numbers.
        /// </summary>
        Default, Critical, Recommended, Optional, BIOS = 4, Extra = 9, Offer = 10, CRITICAL = Critical
    }

    public enum PackageType
    {
        Others, Application, Driver, Bios, FirmWare, BIOS = Bios, FIRMWARE = FirmWare
    }

    public enum ReturnCodeType
    {
        nulltype,
        rc,
        rcfailure
    }

    /// <summary>
    /// Values are positional, 0 to 5; inserting a member would renumber the ones after it.
    /// </summary>
    public enum RebootType
    {
        Default,
        RebootForced,
        Reserved,
        RebootRequired,
        Shutdown,
        RebootDelayed,
        Forced = RebootForced,
        Delayed = RebootDelayed,
        NO_REBOOT = Default,
        FORCE_REBOOT = RebootForced
    }

    /// <summary>
    /// Detecting the existence of a certain version via simple file version comparison.
    /// In the case of detectVersionType value of 'File' or 'Inf', the format of detectVersion is the same as the '.NET Framework' assembly version, i.e. major.minor.build.revision (1.0.0.2200). The fileName string attribute is a required component of the detectFile element and indicates the name of the file containing the version information.
    /// In the case of detectVersionType value of 'Registry', the format of detectVersion is a pipe-delimited string of the detect condition and version, i.e. >=|1.0.0.1600.
    /// In the case of detectVersionType value of 'ServiceName', the format of detectVersion is 'Installed' or 'Running'.
    /// </summary>
    public enum DetectVersionType
    {
        File, Inf, Registry, ServiceName
    }

    /// <summary>
    /// Members are lower-case so that their names match the strings used in package files when
    /// parsed.
    /// </summary>
    public enum InstallType
    {
        inf, shell, cmd
    }

    public enum UninstallType
    {
        inf, arp, cmd
    }

    public enum ManualInstallType
    {
        cmd, shell
    }

    public enum RMLicenseCRCSizeType
    {
        Exist,
        None,
        CRCExist,
        SizeExist
    }

    public enum FileListType
    {
        Installer,
        License,
        Readme,
        External,
        ExtrasImage
    }

    /// <summary>
    /// The language encoding of the package in the Windows OS language format. See Microsoft’s Language Identifier Constants.Other languages are possible, but are not captured in the schema.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// NULLTYPE stands for no language and is the last value.
        /// </summary>
        EN, FR, IT, DE, ES, NO, SV, FI, DA, NL, PTB, PTG, AR, CS, EL, HE, HU, PL, RU, TR, JP, KO, CHS, CHT, NULLTYPE
    }

    /// <summary> 
    /// Language Identifier Constants and Strings.
    /// See: http://msdn.microsoft.com/en-us/library/dd318693(VS.85).aspx
    /// </summary>
    public enum NativeLanguage
    {
        /// <summary>
        /// Values are Windows language identifiers, so a cast gives the LCID directly; for example,
        /// (int)ENU is 1033.
        /// </summary>
        ARA = 1025,/* Primary groupName:            Arabic*/
        BGR = 1026,/* Primary groupName:            Bulgarian*/
        CHT = 1028,/* Primary groupName:            Chinese (Traditional) */
        CSY = 1029, /* Primary groupName:           Czech */
        DAN = 1030, /* Primary groupName:           Danish */
        DEU = 1031, /* Primary groupName:           German */
        ELL = 1032, /* Primary groupName:           Greek */
        ENU = 1033, /* Primary groupName:           English (United States) */
        FIN = 1035, /* Primary groupName:           Finnish */
        FRA = 1036, /* Primary groupName:           French */
        HEB = 1037, /* Primary groupName:           Hebrew */
        HUN = 1038, /* Primary groupName:           Hungarian */
        ITA = 1040, /* Primary groupName:           Italian */
        JPN = 1041, /* Primary groupName:           Japanese */
        KOR = 1042, /* Primary groupName:           Korean */
        NLD = 1043, /* Primary groupName:           Dutch */
        NOR = 1044, /* Primary groupName:           Norwegian (Bokml, Nynorsk) */
        PLK = 1045, /* Primary groupName:           Polish */
        PTB = 1046, /* Primary groupName:           Portuguese (Brazil) */
        ROM = 1048, /* Primary groupName:           Romanian */
        RUS = 1049, /* Primary groupName:           Russian */
        SKY = 1051, /* Primary groupName :           Slovak */
        SVE = 1053, /* Primary groupName:           Swedish */
        THA = 1054, /* Primary groupName :           Thai */
        TRK = 1055, /* Primary groupName :           Turkish */
        UKR = 1058, /* Primary groupName:           Ukrainian */
        SLV = 1060, /* Primary groupName:           Slovenian */
        ETI = 1061, /* Primary groupName:           Estonian */
        LVI = 1062, /* Primary groupName:           Latvian */
        LTH = 1063, /* Primary groupName:           Lithuanian */
        CHS = 2052, /* Primary groupName :           Chinese (Simplified) */
        PTG = 2070, /* Primary groupName :           Portuguese (Portugal) */
        SRL = 2074, /* Serbian (Latin) */
        ZHH = 3076, /* Chinese (Hong Kong S.A.R.)*/
        ESN = 3082, /* Spanish (Modern Sort) (Spain) */
        HRB = 4122  /* Primary groupName:           Croatian */
    }

    /// <summary>
    /// The following table describes the order of priority for all package types and the behavior defined for each of those priorities.
    /// 1 > Highest ...
    /// 5 > Lowest
    /// </summary>
    public enum PackagePriority
    {
        /// <summary>
        /// Smaller numbers install earlier, running from Highest = 1 to Lowest = 5.
        /// </summary>
        Highest = 1, // Install this before any other applications.
        High,  // This package is preferable over other packages that are not defined as "High" priority.
        Middle, // Install after all packages that have been defined as high priority are installed.
        Low, // Install after the packages that are defined as medium priority are installed.
        Lowest // Install this after any other packages.
    }

    /// <summary>
    /// The flow of controls for the policy
    /// </summary>
    public enum RuleType
    {
        LogicalEnclosure, Method
    }

    public enum KeyType
    {
        /// <summary>
        /// The names match the Windows registry value types, so Enum.Parse can read them from text.
        /// </summary>
        REG_SZ,
        REG_BINARY,
        REG_DWORD,
        REG_EXPAND_SZ
    }

}
