/// <summary>
/// Mode and quality settings for the sky system. They cover the ambient light source, cloud, mesh,
/// star and sky quality, colour output, range and space, fog type, moon and star positioning, and
/// reflection type.
/// </summary>
public enum TOD_AmbientType
{
    None,
    Color,
    Gradient,
    Spherical
}

public enum TOD_CloudQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_ColorOutputType
{
    Raw,
    Dithered
}

public enum TOD_ColorRangeType
{
    Auto,
    HDR,
    LDR
}

public enum TOD_ColorSpaceType
{
    Auto,
    Linear,
    Gamma
}

public enum TOD_FogType
{
    None,
    Color,
    Directional
}

public enum TOD_MeshQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_MoonPositionType
{
    OppositeToSun,
    Realistic
}

public enum TOD_ReflectionType
{
    None,
    Cubemap
}

public enum TOD_SkyQualityType
{
    PerVertex,
    PerPixel
}

public enum TOD_StarQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_StarsPositionType
{
    Static,
    Rotating
}
