//////////////////////////////////////////////////////////////////////
// Sprite shader: draws the quad mesh as a square facing the camera,
// centred on uPoint (model coordinates) with sides of uSize (world
// units), coloured uColor times the texture at register 0 (white when
// no texture is bound). The quad's texture coordinates (0..1) give the
// corners, so the quad's own positions are not used.
//////////////////////////////////////////////////////////////////////

float4x4 uMMatrix4;
float4x4 uVMatrix4;
float4x4 uPVMatrix4;
float4 uColor = float4(1.0, 1.0, 1.0, 1.0);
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
};

PSInput VS(VSInput input)
{
    PSInput output;
    float2 corner = input.TexCoord - 0.5;
    // The first two rows of the view matrix are the camera's right and
    // up axes in world coordinates.
    float3 right = uVMatrix4[0].xyz;
    float3 up = uVMatrix4[1].xyz;
    float4 centre = mul(uMMatrix4, float4(uPoint, 1.0));
    float3 world = centre.xyz / centre.w + (right * corner.x + up * corner.y) * uSize;
    output.Position = mul(uPVMatrix4, float4(world, 1.0));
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

technique Sprite
{
    pass P0
    {
        Profile = 10.0;
        VertexShader = VS;
        PixelShader = PS;
    }
}
