//////////////////////////////////////////////////////////////////////
// Horizontal blur shader (screen quad): a 9-tap Gaussian along x
// over the pass image at register 4, reaching uBlurSize texels each
// side. A mask at register 3 lessens the blur where its alpha is high;
// with no mask bound it reads 0 and the blur is whole.
//////////////////////////////////////////////////////////////////////

float uBlurSize = 1.0;

Texture2D uTexture4;
SamplerState uTexture4Sampler;
Texture2D uTexture3;
SamplerState uTexture3Sampler;

static const float Weights[5] = { 0.2270270, 0.1945946, 0.1216216, 0.0540540, 0.0162162 };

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
    float2 texel = 1.0 / max(float2(w, h), 1.0);

    float mask = uTexture3.SampleLevel(uTexture3Sampler, input.TexCoord, 0).a;
    float2 offset = float2(texel.x, 0.0) * uBlurSize * 0.25 * (1.0 - saturate(mask));

    float4 sum = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord, 0) * Weights[0];
    [unroll]
    for (int i = 1; i < 5; i++)
    {
        sum += uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord + offset * i, 0) * Weights[i];
        sum += uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord - offset * i, 0) * Weights[i];
    }
    return sum;
}

technique BlurX
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
