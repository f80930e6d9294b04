#version 110

// Cell (toon) shading: uColor lit on both faces by the light at uLightPosition in three flat
// bands.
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
    float d = abs(dot(fragNorm / len, normalize(uLightPosition - fragPos)));
    if (d > 0.8) shade = 1.0;
    else if (d > 0.4) shade = 0.7;
    else shade = 0.4;
  }
  gl_FragColor = vec4(uColor.rgb * shade, uColor.a);
}
