#version 110

// Default shading: uColor lit on both faces by the scene light at uLightPosition (world
// coordinates), ambient plus diffuse. Lines and points carry no normal and are drawn unlit.
uniform vec4 uColor;          // Draw.Color / material uniforms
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
