//////////////////////////////////////////////////////////////////////
// Default shader: uColor times the texture at register 0 (white when
// no texture is bound), lit on both faces by the scene light at
// uLightPosition (world coordinates).
// Matrices follow the column-vector convention: clip = PV * M * p.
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

// Ambient plus two-sided diffuse from the scene light; lines and points
// carry no normal and are drawn unlit.
float Shade(float3 n, float3 worldPos)
{
    float len = length(n);
    if (len <= 0.0)
        return 1.0;
    float3 l = normalize(uLightPosition - worldPos);
    return 0.35 + 0.65 * abs(dot(n / len, l));
}

float4 PS(PSInput input) : SV_Target
{
    float4 c = uColor * TextureColor(input.TexCoord);
    c.rgb *= Shade(input.Normal, input.WorldPos);
    return c;
}

technique Default
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
