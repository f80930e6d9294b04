//////////////////////////////////////////////////////////////////////
// Oren-Nayar shader: uColor times the texture at register 0 (white when
// no texture is bound), lit as a rough diffuse surface by the light at
// uLightPosition (world coordinates).
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uVMatrix4;
float4x4 uPVMatrix4;
float4 uColor = float4(1.0, 1.0, 1.0, 1.0);
float3 uLightPosition;

Texture2D uTexture0;
SamplerState uTexture0Sampler;

static const float Ambient = 0.2;
// Surface roughness (standard deviation of the facet slopes, radians).
static const float Roughness = 0.5;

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

float OrenNayarDiffuse(float3 n, float3 l, float3 v)
{
    float s2 = Roughness * Roughness;
    float a = 1.0 - 0.5 * s2 / (s2 + 0.33);
    float b = 0.45 * s2 / (s2 + 0.09);

    float nl = saturate(dot(n, l));
    float nv = saturate(dot(n, v));
    float thetaI = acos(nl);
    float thetaR = acos(nv);
    float alpha = max(thetaI, thetaR);
    float beta = min(thetaI, thetaR);

    // Cosine of the azimuth between light and view around the normal.
    float3 lp = l - n * nl;
    float3 vp = v - n * nv;
    float lpl = length(lp);
    float vpl = length(vp);
    float cosPhi = (lpl > 1e-6 && vpl > 1e-6) ? dot(lp / lpl, vp / vpl) : 0.0;

    return nl * (a + b * max(0.0, cosPhi) * sin(alpha) * tan(beta));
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
    if (dot(n, v) < 0.0)
        n = -n;

    c.rgb *= Ambient + (1.0 - Ambient) * OrenNayarDiffuse(n, l, v);
    return c;
}

technique OrenNayar
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
