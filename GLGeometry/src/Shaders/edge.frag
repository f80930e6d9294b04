#version 130

// Edges (screen quad): finds edges in the camera's depth-normal map (unit 4) by comparing each
// point with its neighbours uWidth texels away. Depth jumps count uDepthFactor times, normal
// changes uNormalFactor times; the edge strength 0..1 is written as grey, alpha 1. Version 1.30
// for textureSize.
uniform sampler2D uTexture4;  // the camera's depth-normal map
uniform float uWidth;
uniform float uDepthFactor;
uniform float uNormalFactor;

varying vec2 texCoord;

void main()
{
  vec2 texel = uWidth / max(vec2(textureSize(uTexture4, 0)), vec2(1.0));
  vec4 c = texture2D(uTexture4, texCoord);
  vec4 l = texture2D(uTexture4, texCoord - vec2(texel.x, 0.0));
  vec4 r = texture2D(uTexture4, texCoord + vec2(texel.x, 0.0));
  vec4 b = texture2D(uTexture4, texCoord - vec2(0.0, texel.y));
  vec4 t = texture2D(uTexture4, texCoord + vec2(0.0, texel.y));
  float depth = abs(l.a + r.a - 2.0 * c.a) + abs(t.a + b.a - 2.0 * c.a);
  float normal = length(l.rgb - r.rgb) + length(t.rgb - b.rgb);
  float e = clamp(depth * uDepthFactor + normal * uNormalFactor, 0.0, 1.0);
  gl_FragColor = vec4(e, e, e, 1.0);
}
