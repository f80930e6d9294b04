#version 110

// Statics results display, lit: as stat_fs, shaded by the scene light on the density
// surface, whose normal is the gradient of the density (alpha of ColorImage2).
uniform sampler3D uTexture0;  // ColorImage: rgba from the visualizer's colour maps
uniform sampler3D uTexture1;  // ColorImage2: a = density
uniform float uTransparency;  // opacity factor (MLVolumeSprite.Transparency)
uniform float uIsoValue1;     // lowest density shown
uniform float uIsoValue2;     // highest density shown
uniform mat4 uTMatrix4;       // world -> texture space, to carry the gradient back to world
uniform vec3 uLightPosition;  // SpotLight.ApplyToShader

varying vec3 fragPos;
varying vec3 texCoord;

const float DELTA = 0.01;     // gradient step in texture space

float sampleDensity(vec3 tc)
{
  return texture3D(uTexture1, clamp(tc, 0.0, 1.0)).a;
}

float shade(vec3 tc)
{
  vec3 g = vec3(
    sampleDensity(tc + vec3(DELTA, 0.0, 0.0)) - sampleDensity(tc - vec3(DELTA, 0.0, 0.0)),
    sampleDensity(tc + vec3(0.0, DELTA, 0.0)) - sampleDensity(tc - vec3(0.0, DELTA, 0.0)),
    sampleDensity(tc + vec3(0.0, 0.0, DELTA)) - sampleDensity(tc - vec3(0.0, 0.0, DELTA)));
  vec3 n = vec3(dot(uTMatrix4[0].xyz, g), dot(uTMatrix4[1].xyz, g), dot(uTMatrix4[2].xyz, g));
  float len = length(n);
  if (len <= 0.0)
    return 1.0;
  vec3 l = normalize(uLightPosition - fragPos);
  return 0.35 + 0.65 * abs(dot(n / len, l));
}

void main()
{
  if (any(lessThan(texCoord, vec3(0.0))) || any(greaterThan(texCoord, vec3(1.0))))
    discard;
  float density = texture3D(uTexture1, texCoord).a;
  if (density < uIsoValue1 || density > uIsoValue2)
    discard;
  vec4 c = texture3D(uTexture0, texCoord);
  gl_FragColor = vec4(c.rgb * shade(texCoord), c.a * uTransparency);
}
