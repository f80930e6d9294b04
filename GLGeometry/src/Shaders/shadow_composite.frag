#version 110

// Shadow composite (screen quad): darkens the image towards uColor as much as the shadow pass
// (unit 4) says, times uColor.a. The output is 1 where there is no shadow, for the multiply
// blend it is drawn with.
uniform sampler2D uTexture4;  // the shadow pass
uniform vec4 uColor;

varying vec2 texCoord;

void main()
{
  float k = clamp(texture2D(uTexture4, texCoord).r * uColor.a, 0.0, 1.0);
  gl_FragColor = vec4(mix(vec3(1.0), uColor.rgb, k), 1.0);
}
