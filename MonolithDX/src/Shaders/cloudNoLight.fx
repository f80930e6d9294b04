////////////////////////////////////////////////////////////////////////
// Shape field as a cloud: voxels whose shape value (red) lies between
// the iso values, in grey.
// Unlit, for sections.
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

Texture3D uTexture0;                // voxel field (MLVolumeSprite slot 0)
SamplerState uTexture0Sampler;

static const float3 ShapeColor = float3(0.85, 0.85, 0.85);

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

float4 PS(PSInput input) : SV_Target
{
    float3 t = input.TexCoord;
    // The slices are larger than the volume: cut at the box.
    clip(t);
    clip(1.0 - t);
    float4 v = uTexture0.SampleLevel(uTexture0Sampler, t, 0);
    clip(v.r - uIsoValue1);
    clip(uIsoValue2 - v.r);

    float3 c = ShapeColor;
    float a = uTransparency;
    return float4(c, a);
}

technique VoxelsShapeNoLight
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
