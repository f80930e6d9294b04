#version 110

// Light composite (screen quad): lays a light pass (unit 4) over the image, tinted by uColor and
// scaled by uColor.a, for an additive blend.
uniform sampler2D uTexture4;  // the light pass
uniform vec4 uColor;

varying vec2 texCoord;

void main()
{
  vec4 light = texture2D(uTexture4, texCoord);
  gl_FragColor = vec4(light.rgb * uColor.rgb * uColor.a, light.a * uColor.a);
}
