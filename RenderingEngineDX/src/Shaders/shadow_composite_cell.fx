//////////////////////////////////////////////////////////////////////
// Cell shadow composite shader (screen quad): as shadow_composite.fx
// (uColor, shadow pass at register 4), with the shadow cut into three
// flat steps for a toon look.
//////////////////////////////////////////////////////////////////////

float4 uColor = float4(0.0, 0.0, 0.0, 0.5);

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
    float2 TexCoord : TEXCOORD0;
};

// The screen quad is given in clip coordinates (-1..1) and drawn as it
// is; the texture coordinate of each screen point follows from its
// position, so the pass reads what the same screen point got.
PSInput VS(VSInput input)
{
    PSInput output;
    output.Position = float4(input.Position.xy, 0.0, 1.0);
    output.TexCoord = float2(0.5 + 0.5 * input.Position.x, 0.5 - 0.5 * input.Position.y);
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    float s = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord, 0).r;
    s = floor(saturate(s) * 3.0 + 0.5) / 3.0;
    float k = saturate(s * uColor.a);
    return float4(lerp(float3(1.0, 1.0, 1.0), uColor.rgb, k), 1.0);
}

technique ShadowCompositeCell
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
