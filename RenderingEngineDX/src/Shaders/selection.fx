//////////////////////////////////////////////////////////////////////
// Selection shader: writes the selectable's ID, split into four bytes
// as 0..1 values, into every covered pixel.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uPVMatrix4;
float4 Index;

struct VSInput
{
    float3 Position : POSITION;
    float3 Normal   : NORMAL;
    float2 TexCoord : TEXCOORD0;
};

struct PSInput
{
    float4 Position : SV_Position;
};

PSInput VS(VSInput input)
{
    PSInput output;
    output.Position = mul(uPVMatrix4, mul(uMMatrix4, float4(input.Position, 1.0)));
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    return Index;
}

technique Selection
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
