#version 110

// Shape field as a cloud: voxels whose shape value (red) lies between the iso values, in grey.
// Unlit, for sections.
uniform sampler3D uTexture0;  // voxel field: r = shape, g = material ratio (MLVolumeSprite slot 0)
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency; 1 for sections)
uniform float uIsoValue1;     // lower bound of the shown shape values
uniform float uIsoValue2;     // upper bound of the shown shape values

varying vec3 fragPos;
varying vec3 texCoord;

const vec3 SHAPECOLOR = vec3(0.85);

void main()
{
  // The slices are larger than the volume; the texture repeats, so cut at the box.
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  vec4 v = texture3D(uTexture0, texCoord);
  if (v.r < uIsoValue1 || v.r > uIsoValue2)
    discard;
  gl_FragColor = vec4(SHAPECOLOR, uTransparency);
}
