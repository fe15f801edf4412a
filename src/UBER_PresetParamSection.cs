/// <summary>
/// Preset parameter sections: All, or one of wetness, glitter, translucency and snow.
/// </summary>
public enum UBER_PresetParamSection
{
    All,
    Wetness,
    Glitter,
    Translucency,
    Snow
}
