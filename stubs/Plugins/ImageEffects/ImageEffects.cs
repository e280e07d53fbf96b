// Stand-in for the Unity Standard Assets image effects (FastBloom, TiltShiftHdr, DepthOfField34, ColorCorrectionCurves, AntialiasingAsPostEffect): camera components that keep their settings; nothing is rendered.
using UnityEngine;

public enum DofResolution
{
    High = 2,
    Medium = 3,
    Low = 4
}

public enum Dof34QualitySetting
{
    OnlyBackground = 1,
    BackgroundAndForeground = 2
}

public enum DofBlurriness
{
    Low = 1,
    High = 2,
    VeryHigh = 4
}

public enum AAMode
{
    FXAA2,
    FXAA3Console,
    FXAA1PresetA,
    FXAA1PresetB,
    NFAA,
    SSAA,
    DLAA
}

public class FastBloom : MonoBehaviour
{
    public enum Resolution
    {
        Low,
        High
    }

    public enum BlurType
    {
        Standard,
        Sgx
    }

    public float threshhold = 0.25f;
    public float intensity = 0.75f;
    public float blurSize = 1f;
    public int blurIterations = 1;
    public Resolution resolution = Resolution.Low;
    public BlurType blurType = BlurType.Standard;
    public Shader fastBloomShader;
}

public class TiltShiftHdr : MonoBehaviour
{
    public enum TiltShiftMode
    {
        TiltShiftMode,
        IrisMode
    }

    public enum TiltShiftQuality
    {
        Preview,
        Normal,
        High
    }

    public TiltShiftMode mode = TiltShiftMode.TiltShiftMode;
    public TiltShiftQuality quality = TiltShiftQuality.Normal;
    public float blurArea = 1f;
    public float maxBlurSize = 5f;
    public int downsample;
    public Shader tiltShiftShader;
}

public class DepthOfField34 : MonoBehaviour
{
    public bool simpleTweakMode = true;
    public Transform objectFocus;
    public float smoothness = 0.5f;
    public float focalSize;
    public Shader dofBlurShader;
    public Shader dofShader;
    public Shader bokehShader;
}

/// <summary>
/// This class declares no settings, while the Standard Assets ColorCorrectionCurves exposes its
/// colour curves and saturation, so code that sets those members cannot compile against this stub.
/// </summary>
public class ColorCorrectionCurves : MonoBehaviour
{
}

public class AntialiasingAsPostEffect : MonoBehaviour
{
    public AAMode mode = AAMode.FXAA3Console;
}
