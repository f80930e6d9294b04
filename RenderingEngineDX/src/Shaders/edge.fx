//////////////////////////////////////////////////////////////////////
// Edge shader (screen quad): finds edges in the camera's depth-normal
// map (depthnormal.fx output, register 4) by comparing each point with
// its neighbours uWidth texels away. Depth jumps count uDepthFactor
// times, normal changes uNormalFactor times; the edge strength 0..1 is
// written as grey, alpha 1.
//////////////////////////////////////////////////////////////////////

float uWidth = 1.0;
float uDepthFactor = 500.0;
float uNormalFactor = 1.0;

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
    uint w, h;
    uTexture4.GetDimensions(w, h);
    float2 texel = uWidth / max(float2(w, h), 1.0);

    float4 c = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord, 0);
    float4 l = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord - float2(texel.x, 0.0), 0);
    float4 r = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord + float2(texel.x, 0.0), 0);
    float4 t = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord - float2(0.0, texel.y), 0);
    float4 b = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord + float2(0.0, texel.y), 0);

    float depth = abs(l.a + r.a - 2.0 * c.a) + abs(t.a + b.a - 2.0 * c.a);
    float normal = length(l.rgb - r.rgb) + length(t.rgb - b.rgb);

    float e = saturate(depth * uDepthFactor + normal * uNormalFactor);
    return float4(e, e, e, 1.0);
}

technique Edge
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
