#version 110

// Statics results display: the colour-mapped result (ColorImage, slot 0) where the element
// density (alpha of ColorImage2, slot 1) lies between the sprite's iso values.
uniform sampler3D uTexture0;  // ColorImage: rgba from the visualizer's colour maps
uniform sampler3D uTexture1;  // ColorImage2: a = density
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency)
uniform float uIsoValue1;     // lowest density shown
uniform float uIsoValue2;     // highest density shown

varying vec3 fragPos;
varying vec3 texCoord;

void main()
{
  // The slices are larger than the volume; the textures repeat, so cut at the box.
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  float density = texture3D(uTexture1, texCoord).a;
  if (density < uIsoValue1 || density > uIsoValue2)
    discard;
  vec4 c = texture3D(uTexture0, texCoord);
  gl_FragColor = vec4(c.rgb, c.a * uTransparency);
}
