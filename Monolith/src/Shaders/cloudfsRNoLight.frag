#version 110

// Raster view: each voxel takes one material, as printed: material 2 where the ratio (green) is at least one half.
// Unlit, for sections.
uniform sampler3D uTexture0;  // voxel field: r = shape, g = material ratio (MLVolumeSprite slot 0)
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency; 1 for sections)
uniform float uIsoValue1;     // lower bound of the shown shape values
uniform float uIsoValue2;     // upper bound of the shown shape values
uniform vec4 uColor1;         // material 1 colour (VoxelImage.Color1)
uniform vec4 uColor2;         // material 2 colour (VoxelImage.Color2)

varying vec3 fragPos;
varying vec3 texCoord;

void main()
{
  // The slices are larger than the volume; the texture repeats, so cut at the box.
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  vec4 v = texture3D(uTexture0, texCoord);
  if (v.r < uIsoValue1 || v.r > uIsoValue2)
    discard;
  vec4 c = v.g < 0.5 ? uColor1 : uColor2;
  gl_FragColor = vec4(c.rgb, c.a * uTransparency);
}
