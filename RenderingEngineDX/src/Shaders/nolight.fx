//////////////////////////////////////////////////////////////////////
// Unlit shader: uColor times the texture at register 0 (white when no
// texture is bound).
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uPVMatrix4;
float4 uColor = float4(1.0, 1.0, 1.0, 1.0);

Texture2D uTexture0;
SamplerState uTexture0Sampler;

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

PSInput VS(VSInput input)
{
    PSInput output;
    output.Position = mul(uPVMatrix4, mul(uMMatrix4, float4(input.Position, 1.0)));
    output.TexCoord = input.TexCoord;
    return output;
}

float4 TextureColor(float2 uv)
{
    uint w, h;
    uTexture0.GetDimensions(w, h);
    if (w == 0)
        return float4(1.0, 1.0, 1.0, 1.0);
    return uTexture0.Sample(uTexture0Sampler, uv);
}

float4 PS(PSInput input) : SV_Target
{
    return uColor * TextureColor(input.TexCoord);
}

technique NoLight
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
