/// <summary>
/// Option sets for the terrain shader tools: colour channel choice, fog model, detail levels from
/// POM_SoftShadows down to SIMPLE, and the sections of its editor menus.
/// </summary>
public enum RTPColorChannels
{
    R,
    G,
    B,
    A
}

public enum RTPFogType
{
    Exponential,
    Exp2,
    Linear,
    None
}

public enum RTPLodLevel
{
    POM_SoftShadows,
    POM_HardShadows,
    POM_NoShadows,
    PM,
    SIMPLE
}

public enum ReliefTerrainControlTexturesItems
{
    Compose,
    Acquire,
    Controlmaps
}

public enum ReliefTerrainDerivedTexturesItems
{
    Atlasing,
    Heightmaps,
    Bumpmaps,
    Globalnormal
}

public enum ReliefTerrainMenuItems
{
    Details,
    Control,
    CombinedTextures,
    GeneralSettings
}

public enum ReliefTerrainSettingsItems
{
    MainSettings,
    UVblend,
    GlobalColor,
    GlobalNormal,
    Superdetail,
    POMSettings,
    VerticalTex,
    Snow,
    Water,
    Glitter
}

/// <summary>
/// A coarser three-step detail level than RTPLodLevel, without the shadow variants.
/// </summary>
public enum TerrainShaderLod
{
    POM,
    PM,
    SIMPLE
}
