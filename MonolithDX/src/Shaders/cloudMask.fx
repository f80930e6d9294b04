////////////////////////////////////////////////////////////////////////
// Mask view: the shape between the iso values, selected voxels (mask
// image, red, slot 1) in grey, the rest tinted and faint.
// Lit by the scene light, shaded by the field gradient.
// The slices of MLVolumeSprite (RenderField, RenderSection, RenderZSection,
// RenderSectionTable) are drawn through the voxel field at register 0
// (r = shape, g = material ratio); uTMatrix4 takes world points into
// its unit cube.
////////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;                 // model matrix
float4x4 uPVMatrix4;                // projection * view
float4x4 uTMatrix4;                 // world -> [0,1]^3 of the 3D texture
float uTransparency;                // opacity factor (1 for sections)
float uIsoValue1;                   // lower bound of the shown shape values
float uIsoValue2;                   // upper bound of the shown shape values
float3 uLightPosition;              // SpotLight.ApplyToShader

Texture3D uTexture0;                // voxel field (MLVolumeSprite slot 0)
SamplerState uTexture0Sampler;
Texture3D uTexture1;                // selection mask (MLVolumeSprite slot 1), red = mask value
SamplerState uTexture1Sampler;

static const float3 ShapeColor = float3(0.85, 0.85, 0.85);
static const float3 UnselectedColor = float3(0.9, 0.3, 0.2);
static const float Delta = 0.01;     // gradient step in texture space

struct VSInput
{
    float3 Position : POSITION;
    float3 Normal   : NORMAL;
    float2 TexCoord : TEXCOORD0;
};

struct PSInput
{
    float4 Position : SV_Position;
    float3 WorldPos : TEXCOORD1;
    float3 TexCoord : TEXCOORD0;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float4 p = mul(uMMatrix4, float4(input.Position, 1.0));
    output.WorldPos = p.xyz;
    output.TexCoord = mul(uTMatrix4, p).xyz;
    output.Position = mul(uPVMatrix4, p);
    return output;
}

float SampleShape(float3 t)
{
    return uTexture0.SampleLevel(uTexture0Sampler, saturate(t), 0).r;
}

// Diffuse light on the shape's surface, both sides: the normal is the
// gradient of the shape channel, taken to world space by the transpose
// of uTMatrix4.
float Shade(float3 t, float3 worldPos)
{
    float3 g = float3(
        SampleShape(t + float3(Delta, 0.0, 0.0)) - SampleShape(t - float3(Delta, 0.0, 0.0)),
        SampleShape(t + float3(0.0, Delta, 0.0)) - SampleShape(t - float3(0.0, Delta, 0.0)),
        SampleShape(t + float3(0.0, 0.0, Delta)) - SampleShape(t - float3(0.0, 0.0, Delta)));
    float3 n = mul(g, (float3x3)uTMatrix4);
    float len = length(n);
    if (len <= 0.0)
        return 1.0;
    float3 l = normalize(uLightPosition - worldPos);
    return 0.35 + 0.65 * abs(dot(n / len, l));
}

float4 PS(PSInput input) : SV_Target
{
    float3 t = input.TexCoord;
    // The slices are larger than the volume: cut at the box.
    clip(t);
    clip(1.0 - t);
    float4 v = uTexture0.SampleLevel(uTexture0Sampler, t, 0);
    clip(v.r - uIsoValue1);
    clip(uIsoValue2 - v.r);

    float m = uTexture1.SampleLevel(uTexture1Sampler, t, 0).r;
    float3 c = lerp(UnselectedColor, ShapeColor, m);
    float a = uTransparency * lerp(0.25, 1.0, m);
    return float4(c * Shade(t, input.WorldPos), a);
}

technique VoxelsMask
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
