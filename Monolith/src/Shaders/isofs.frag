#version 110

// Iso-surface shading: the surface colour lit by the scene light, on both faces
// (the shell between two iso values has faces pointing either way).
uniform vec4 uColor;          // surface colour (material uniforms / Draw.Color)
uniform vec3 uLightPosition;  // SpotLight.ApplyToShader

varying vec3 fragPos;
varying vec3 fragNorm;

void main()
{
  float shade = 1.0;
  float len = length(fragNorm);
  if (len > 0.0)
  {
    vec3 l = normalize(uLightPosition - fragPos);
    shade = 0.35 + 0.65 * abs(dot(fragNorm / len, l));
  }
  gl_FragColor = vec4(uColor.rgb * shade, uColor.a);
}
