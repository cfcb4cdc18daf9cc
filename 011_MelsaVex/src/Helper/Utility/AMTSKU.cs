namespace MelsaVex.Helper.Utility
{
    /// <summary>
    /// The AMT SKU of a platform. Callers name a SKU in several ways; the names of one SKU share a
    /// value. The AMT_VERSION_* names are the SKUs as the older clients report them, in the same
    /// order (2.0 full AMT, 3.0 standard manageability, 4.0 level III).
    /// </summary>
    public enum AMTSKU
    {
        UNKNOWN = 0,
        Unknown = UNKNOWN,

        AMTSKUTYPE_AMT = 1,
        AMT = AMTSKUTYPE_AMT,
        AMT_1 = AMTSKUTYPE_AMT,
        Ultra = AMTSKUTYPE_AMT,
        CorporateManageable = AMTSKUTYPE_AMT,
        AMT_VERSION_2_0 = AMTSKUTYPE_AMT,

        AMTSKUTYPE_SMB = 2,
        StdMgnt = AMTSKUTYPE_SMB,
        SMB_2 = AMTSKUTYPE_SMB,
        Standard = AMTSKUTYPE_SMB,
        AMT_VERSION_3_0 = AMTSKUTYPE_SMB,

        AMTSKUTYPE_EMA10X = 3,
        Level3Upgrade = AMTSKUTYPE_EMA10X,
        AMT_3 = AMTSKUTYPE_EMA10X,
        Moderate = AMTSKUTYPE_EMA10X,
        AMT_VERSION_4_0 = AMTSKUTYPE_EMA10X,

        AMTSKUTYPE_NONE = 4
    }
}
