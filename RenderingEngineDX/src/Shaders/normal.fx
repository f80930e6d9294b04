//////////////////////////////////////////////////////////////////////
// Normal shader: shows the eye-space normal as a colour, each
// component mapped from -1..1 to 0..1.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uVMatrix4;
float4x4 uPVMatrix4;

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
};

PSInput VS(VSInput input)
{
    PSInput output;
    output.Position = mul(uPVMatrix4, mul(uMMatrix4, float4(input.Position, 1.0)));
    output.Normal = mul(uVMatrix4, mul(uMMatrix4, float4(input.Normal, 0.0))).xyz;
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    float ln = length(input.Normal);
    float3 n = (ln > 1e-6) ? input.Normal / ln : float3(0.0, 0.0, 1.0);
    return float4(n * 0.5 + 0.5, 1.0);
}

technique Normal
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
