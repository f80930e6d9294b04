//////////////////////////////////////////////////////////////////////
// Light composite shader (screen quad): lays a light pass (register 4)
// over the image, tinted by uColor and scaled by uColor.a, for an
// additive blend.
//////////////////////////////////////////////////////////////////////

float4 uColor = float4(1.0, 1.0, 1.0, 1.0);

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
    float4 light = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord, 0);
    return float4(light.rgb * uColor.rgb * uColor.a, light.a * uColor.a);
}

technique LightComposite
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
