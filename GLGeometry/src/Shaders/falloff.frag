#version 110

// Falloff shading: uColor, full where the surface faces the eye and fading to black towards
// the outline.
uniform vec4 uColor;     // Draw.Color / material uniforms
uniform mat4 uVMatrix4;  // view matrix (ShaderProgram.SetViewMatrix)

varying vec3 fragPos;
varying vec3 fragNorm;

void main()
{
  float shade = 1.0;
  float len = length(fragNorm);
  if (len > 0.0)
  {
    vec3 p = vec3(uVMatrix4 * vec4(fragPos, 1.0));
    vec3 n = normalize(vec3(uVMatrix4 * vec4(fragNorm / len, 0.0)));
    shade = abs(dot(n, normalize(-p)));
  }
  gl_FragColor = vec4(uColor.rgb * shade, uColor.a);
}
