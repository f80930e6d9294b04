#version 130

// Vertical blur (screen quad): a 9-tap Gaussian along y over the pass image at unit 4,
// reaching uBlurSize texels each side. Version 1.30 for textureSize.
uniform sampler2D uTexture4;  // the image blurred
uniform float uBlurSize;

varying vec2 texCoord;

void main()
{
  float weights[5] = float[5](0.2270270, 0.1945946, 0.1216216, 0.0540540, 0.0162162);
  vec2 texel = 1.0 / max(vec2(textureSize(uTexture4, 0)), vec2(1.0));
  vec2 offset = vec2(0.0, texel.y * uBlurSize * 0.25);
  vec4 sum = texture2D(uTexture4, texCoord) * weights[0];
  for (int i = 1; i < 5; i++)
  {
    sum += texture2D(uTexture4, texCoord + offset * float(i)) * weights[i];
    sum += texture2D(uTexture4, texCoord - offset * float(i)) * weights[i];
  }
  gl_FragColor = sum;
}
