//////////////////////////////////////////////////////////////////////
// Edge composite shader (screen quad): lays the edge pass (edge.fx
// output, register 4) over the image in uColor, as strongly as the
// edge times uColor.a. uSoften 0..1 mixes each edge value with the
// mean of its 3x3 neighbourhood. The output is 1 where there is no
// edge, so it suits a multiply blend as well as a regular one.
//////////////////////////////////////////////////////////////////////

float4 uColor = float4(0.0, 0.0, 0.0, 0.0);
float uSoften = 0.0;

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
    float2 texel = 1.0 / max(float2(w, h), 1.0);

    float e = uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord, 0).r;
    float mean = 0.0;
    [unroll]
    for (int j = -1; j <= 1; j++)
    {
        [unroll]
        for (int i = -1; i <= 1; i++)
            mean += uTexture4.SampleLevel(uTexture4Sampler, input.TexCoord + float2(i, j) * texel, 0).r;
    }
    mean /= 9.0;
    e = lerp(e, mean, saturate(uSoften));

    float k = saturate(e * uColor.a);
    return float4(lerp(float3(1.0, 1.0, 1.0), uColor.rgb, k), k);
}

technique EdgeComposite
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
