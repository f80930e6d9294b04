//////////////////////////////////////////////////////////////////////
// Phong shader: uColor times the texture at register 0 (white when no
// texture is bound), with ambient, diffuse and specular light from the
// light at uLightPosition (world coordinates).
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uVMatrix4;
float4x4 uPVMatrix4;
float4 uColor = float4(1.0, 1.0, 1.0, 1.0);
float3 uLightPosition;

Texture2D uTexture0;
SamplerState uTexture0Sampler;

static const float Ambient = 0.25;
static const float Specular = 0.4;
static const float Shininess = 32.0;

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
    float3 EyePos   : TEXCOORD1;
    float2 TexCoord : TEXCOORD0;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float4 world = mul(uMMatrix4, float4(input.Position, 1.0));
    output.Position = mul(uPVMatrix4, world);
    output.Normal = mul(uVMatrix4, mul(uMMatrix4, float4(input.Normal, 0.0))).xyz;
    output.EyePos = mul(uVMatrix4, world).xyz;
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
    float ln = length(input.Normal);
    if (ln < 1e-6)
        return c;

    float3 n = input.Normal / ln;
    float3 v = normalize(-input.EyePos);
    float3 lightEye = mul(uVMatrix4, float4(uLightPosition, 1.0)).xyz;
    float3 l = normalize(lightEye - input.EyePos);
    // Two-sided: a face seen from its back is lit as its front.
    if (dot(n, v) < 0.0)
        n = -n;

    float diffuse = saturate(dot(n, l));
    float3 r = reflect(-l, n);
    float specular = (diffuse > 0.0) ? pow(saturate(dot(r, v)), Shininess) : 0.0;
    c.rgb = c.rgb * (Ambient + (1.0 - Ambient) * diffuse) + Specular * specular;
    return c;
}

technique Phong
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
