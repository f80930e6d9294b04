////////////////////////////////////////////////////////////////////////
// Iso Surface Shader Code: the iso-surface mesh (marching cubes of the
// shape channel) in the surface colour, lit by the scene light on both
// faces (the shell between two iso values has faces pointing either
// way).
////////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;                 // model matrix
float4x4 uPVMatrix4;                // projection * view
float4 uColor;                      // surface colour (material uniforms / Draw.Color)
float3 uLightPosition;              // SpotLight.ApplyToShader

struct VSInput
{
    float3 Position : POSITION;
    float3 Normal   : NORMAL;
    float2 TexCoord : TEXCOORD0;
};

struct PSInput
{
    float4 Position : SV_Position;
    float3 WorldPos : TEXCOORD0;
    float3 Normal   : NORMAL;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float4 p = mul(uMMatrix4, float4(input.Position, 1.0));
    output.WorldPos = p.xyz;
    output.Normal = mul(uMMatrix4, float4(input.Normal, 0.0)).xyz;
    output.Position = mul(uPVMatrix4, p);
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    float shade = 1.0;
    float len = length(input.Normal);
    if (len > 0.0)
    {
        float3 l = normalize(uLightPosition - input.WorldPos);
        shade = 0.35 + 0.65 * abs(dot(input.Normal / len, l));
    }
    return float4(uColor.rgb * shade, uColor.a);
}

technique IsoSurface
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
