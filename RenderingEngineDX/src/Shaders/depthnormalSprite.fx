//////////////////////////////////////////////////////////////////////
// Sprite depth-normal shader: the sprite square of sprite.fx (uPoint,
// uSize, camera facing) written as depthnormal.fx writes meshes: a
// normal facing the camera in rgb, depth (z/w) in alpha, only where the
// sprite's texture at register 0 is not transparent.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uVMatrix4;
float4x4 uPVMatrix4;
float3 uPoint;
float uSize = 1.0;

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
    float2 DepthZW  : TEXCOORD1;
};

PSInput VS(VSInput input)
{
    PSInput output;
    float2 corner = input.TexCoord - 0.5;
    float3 right = uVMatrix4[0].xyz;
    float3 up = uVMatrix4[1].xyz;
    float4 centre = mul(uMMatrix4, float4(uPoint, 1.0));
    float3 world = centre.xyz / centre.w + (right * corner.x + up * corner.y) * uSize;
    output.Position = mul(uPVMatrix4, float4(world, 1.0));
    output.TexCoord = input.TexCoord;
    output.DepthZW = output.Position.zw;
    return output;
}

float4 PS(PSInput input) : SV_Target
{
    uint w, h;
    uTexture0.GetDimensions(w, h);
    if (w > 0)
        clip(uTexture0.Sample(uTexture0Sampler, input.TexCoord).a - 0.5);
    // Eye space looks down -z, so a camera-facing normal is +z.
    return float4(0.5, 0.5, 1.0, input.DepthZW.x / input.DepthZW.y);
}

technique DepthNormalSprite
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
