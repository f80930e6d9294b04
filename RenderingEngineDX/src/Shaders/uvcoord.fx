//////////////////////////////////////////////////////////////////////
// UV shader: shows the texture coordinates as red and green.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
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
    float2 TexCoord : TEXCOORD0;
};

PSInput VS(VSInput input)
{
    PSInput output;
    output.Position = mul(uPVMatrix4, mul(uMMatrix4, float4(input.Position, 1.0)));
    output.TexCoord = input.TexCoord;
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    return float4(frac(input.TexCoord), 0.0, 1.0);
}

technique UVCoord
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
