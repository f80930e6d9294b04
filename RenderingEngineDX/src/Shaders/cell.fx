//////////////////////////////////////////////////////////////////////
// Cell (toon) shader: uColor times the texture at register 0, lit on
// both faces by the scene light at uLightPosition in three flat bands.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uPVMatrix4;
float4 uColor = float4(1.0, 1.0, 1.0, 1.0);
float3 uLightPosition;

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
    float3 Normal   : NORMAL;
    float3 WorldPos : TEXCOORD1;
    float2 TexCoord : TEXCOORD0;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float4 world = mul(uMMatrix4, float4(input.Position, 1.0));
    output.Position = mul(uPVMatrix4, world);
    output.Normal = mul(uMMatrix4, float4(input.Normal, 0.0)).xyz;
    output.WorldPos = world.xyz;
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
    float4 c = uColor * TextureColor(input.TexCoord);
    float len = length(input.Normal);
    if (len > 0.0)
    {
        float3 l = normalize(uLightPosition - input.WorldPos);
        float d = abs(dot(input.Normal / len, l));
        float band = (d > 0.8) ? 1.0 : ((d > 0.4) ? 0.7 : 0.4);
        c.rgb *= band;
    }
    return c;
}

technique Cell
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
