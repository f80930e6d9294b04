#version 110

// Raster view: each voxel takes one material, as printed: material 2 where the ratio (green) is at least one half.
// Lit by the scene light, shaded by the field gradient.
uniform sampler3D uTexture0;  // voxel field: r = shape, g = material ratio (MLVolumeSprite slot 0)
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency; 1 for sections)
uniform float uIsoValue1;     // lower bound of the shown shape values
uniform float uIsoValue2;     // upper bound of the shown shape values
uniform vec4 uColor1;         // material 1 colour (VoxelImage.Color1)
uniform vec4 uColor2;         // material 2 colour (VoxelImage.Color2)
uniform mat4 uTMatrix4;       // world -> texture space, to carry the gradient back to world
uniform vec3 uLightPosition;  // SpotLight.ApplyToShader

varying vec3 fragPos;
varying vec3 texCoord;

const float DELTA = 0.01;     // gradient step in texture space

float sampleShape(vec3 tc)
{
  return texture3D(uTexture0, clamp(tc, 0.0, 1.0)).r;
}

// Diffuse light on the shape's surface, both sides: the normal is the gradient of the shape
// channel, taken to world space by the transpose of uTMatrix4.
float shade(vec3 tc)
{
  vec3 g = vec3(
    sampleShape(tc + vec3(DELTA, 0.0, 0.0)) - sampleShape(tc - vec3(DELTA, 0.0, 0.0)),
    sampleShape(tc + vec3(0.0, DELTA, 0.0)) - sampleShape(tc - vec3(0.0, DELTA, 0.0)),
    sampleShape(tc + vec3(0.0, 0.0, DELTA)) - sampleShape(tc - vec3(0.0, 0.0, DELTA)));
  vec3 n = vec3(dot(uTMatrix4[0].xyz, g), dot(uTMatrix4[1].xyz, g), dot(uTMatrix4[2].xyz, g));
  float len = length(n);
  if (len <= 0.0)
    return 1.0;
  vec3 l = normalize(uLightPosition - fragPos);
  return 0.35 + 0.65 * abs(dot(n / len, l));
}

void main()
{
  // The slices are larger than the volume; the texture repeats, so cut at the box.
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  vec4 v = texture3D(uTexture0, texCoord);
  if (v.r < uIsoValue1 || v.r > uIsoValue2)
    discard;
  vec4 c = v.g < 0.5 ? uColor1 : uColor2;
  gl_FragColor = vec4(c.rgb * shade(texCoord), c.a * uTransparency);
}
