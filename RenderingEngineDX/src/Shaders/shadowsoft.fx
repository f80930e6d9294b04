//////////////////////////////////////////////////////////////////////
// Soft shadow shader: as shadow.fx, with a penumbra that widens with
// the distance between the point and what shadows it. Occluders are
// searched within uSpread.x texels of the light's depth map (register
// 4); the penumbra radius is that depth gap times uSpread.y texels,
// between 1 and uSpread.x; the shadow is the fraction of samples within
// it that are shadowed, times uReduction.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uPVMatrix4;
float4x4 uLPVMatrix4;
float uBias = 0.0001;
float2 uSpread = float2(30.0, 8000.0);
float uReduction = 1.0;

Texture2D uTexture4;
SamplerState uTexture4Sampler;

static const int SampleCount = 12;
static const float2 Disk[12] =
{
    float2(-0.326212, -0.405805),
    float2(-0.840144, -0.073580),
    float2(-0.695914,  0.457137),
    float2(-0.203345,  0.620716),
    float2( 0.962340, -0.194983),
    float2( 0.473434, -0.480026),
    float2( 0.519456,  0.767022),
    float2( 0.185461, -0.893124),
    float2( 0.507431,  0.064425),
    float2( 0.896420,  0.412458),
    float2(-0.321940, -0.932615),
    float2(-0.791559, -0.597705)
};

struct VSInput
{
    float3 Position : POSITION;
    float3 Normal   : NORMAL;
    float2 TexCoord : TEXCOORD0;
};

struct PSInput
{
    float4 Position : SV_Position;
    float4 LightPos : TEXCOORD0;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float4 world = mul(uMMatrix4, float4(input.Position, 1.0));
    output.Position = mul(uPVMatrix4, world);
    output.LightPos = mul(uLPVMatrix4, world);
    return output;
}

float SoftShadow(float2 uv, float depth, float2 texel, float2x2 rotation)
{
    // Average depth of the occluders around the point.
    float blockers = 0.0;
    float blockerDepth = 0.0;
    [unroll]
    for (int i = 0; i < SampleCount; i++)
    {
        float2 offset = mul(rotation, Disk[i]) * uSpread.x * texel;
        float d = uTexture4.SampleLevel(uTexture4Sampler, uv + offset, 0).a;
        if (depth - uBias > d)
        {
            blockers += 1.0;
            blockerDepth += d;
        }
    }
    if (blockers == 0.0)
        return 0.0;
    blockerDepth /= blockers;

    float radius = clamp((depth - blockerDepth) * uSpread.y, 1.0, uSpread.x);
    float shadowed = 0.0;
    [unroll]
    for (int j = 0; j < SampleCount; j++)
    {
        float2 offset = mul(rotation, Disk[j]) * radius * texel;
        float d = uTexture4.SampleLevel(uTexture4Sampler, uv + offset, 0).a;
        shadowed += (depth - uBias > d) ? 1.0 : 0.0;
    }
    return shadowed / SampleCount;
}

float4 PS(PSInput input) : SV_Target
{
    if (input.LightPos.w <= 0.0)
        return float4(0.0, 0.0, 0.0, 1.0);

    float3 ndc = input.LightPos.xyz / input.LightPos.w;
    float2 uv = float2(0.5 + 0.5 * ndc.x, 0.5 - 0.5 * ndc.y);
    if (any(uv < 0.0) || any(uv > 1.0))
        return float4(0.0, 0.0, 0.0, 1.0);

    uint w, h;
    uTexture4.GetDimensions(w, h);
    float2 texel = 1.0 / max(float2(w, h), 1.0);

    float s = SoftShadow(uv, ndc.z, texel, float2x2(1.0, 0.0, 0.0, 1.0)) * uReduction;
    return float4(s, s, s, 1.0);
}

technique ShadowSoft
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
