//////////////////////////////////////////////////////////////////////
// Shadow shader (hard): draws the models from the camera and writes how
// much each point is shadowed: uReduction where the light's depth map
// (depthnormal.fx output, depth in alpha, register 4) holds something
// nearer to the light by more than uBias, else 0. uLPVMatrix4 is the
// light's projection-view matrix. The result is grey, alpha 1.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uPVMatrix4;
float4x4 uLPVMatrix4;
float uBias = 0.0001;
float uReduction = 1.0;

Texture2D uTexture4;
SamplerState uTexture4Sampler;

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

float4 PS(PSInput input) : SV_Target
{
    if (input.LightPos.w <= 0.0)
        return float4(0.0, 0.0, 0.0, 1.0);

    float3 ndc = input.LightPos.xyz / input.LightPos.w;
    float2 uv = float2(0.5 + 0.5 * ndc.x, 0.5 - 0.5 * ndc.y);
    // Points outside the light's view are not shadowed.
    if (any(uv < 0.0) || any(uv > 1.0))
        return float4(0.0, 0.0, 0.0, 1.0);

    float occluder = uTexture4.SampleLevel(uTexture4Sampler, uv, 0).a;
    float s = (ndc.z - uBias > occluder) ? uReduction : 0.0;
    return float4(s, s, s, 1.0);
}

technique Shadow
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
