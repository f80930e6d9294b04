#version 110

// Mask view: the shape between the iso values, selected voxels (mask image, red, slot 1) in grey, the rest tinted and faint.
// Unlit, for sections.
uniform sampler3D uTexture0;  // voxel field: r = shape, g = material ratio (MLVolumeSprite slot 0)
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency; 1 for sections)
uniform float uIsoValue1;     // lower bound of the shown shape values
uniform float uIsoValue2;     // upper bound of the shown shape values
uniform sampler3D uTexture1;  // selection mask (MLVolumeSprite slot 1), red = mask value

varying vec3 fragPos;
varying vec3 texCoord;

const vec3 SHAPECOLOR = vec3(0.85);
const vec3 UNSELECTEDCOLOR = vec3(0.9, 0.3, 0.2);

void main()
{
  // The slices are larger than the volume; the texture repeats, so cut at the box.
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  vec4 v = texture3D(uTexture0, texCoord);
  if (v.r < uIsoValue1 || v.r > uIsoValue2)
    discard;
  float m = texture3D(uTexture1, texCoord).r;
  vec3 c = mix(UNSELECTEDCOLOR, SHAPECOLOR, m);
  gl_FragColor = vec4(c, uTransparency * mix(0.25, 1.0, m));
}
