#version 110

// Cell shadow composite (screen quad): as shadow_composite (uColor, shadow pass at unit 4), with
// the shadow cut into three flat steps for a toon look.
uniform sampler2D uTexture4;  // the shadow pass
uniform vec4 uColor;

varying vec2 texCoord;

void main()
{
  float s = floor(clamp(texture2D(uTexture4, texCoord).r, 0.0, 1.0) * 3.0 + 0.5) / 3.0;
  float k = clamp(s * uColor.a, 0.0, 1.0);
  gl_FragColor = vec4(mix(vec3(1.0), uColor.rgb, k), 1.0);
}
