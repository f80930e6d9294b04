#version 130

// Edge composite (screen quad): lays the edge pass (unit 4) over the image in uColor, as
// strongly as the edge times uColor.a. uSoften 0..1 mixes each edge value with the mean of its
// 3x3 neighbourhood. The output is 1 where there is no edge, so it suits a multiply blend as
// well as a regular one. Version 1.30 for textureSize.
uniform sampler2D uTexture4;  // the edge pass
uniform vec4 uColor;
uniform float uSoften;

varying vec2 texCoord;

void main()
{
  vec2 texel = 1.0 / max(vec2(textureSize(uTexture4, 0)), vec2(1.0));
  float e = texture2D(uTexture4, texCoord).r;
  float mean = 0.0;
  for (int j = -1; j <= 1; j++)
    for (int i = -1; i <= 1; i++)
      mean += texture2D(uTexture4, texCoord + vec2(float(i), float(j)) * texel).r;
  e = mix(e, mean / 9.0, clamp(uSoften, 0.0, 1.0));
  float k = clamp(e * uColor.a, 0.0, 1.0);
  gl_FragColor = vec4(mix(vec3(1.0), uColor.rgb, k), k);
}
