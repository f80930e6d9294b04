#version 110

// The eye-space normal as a colour, each component mapped from -1..1 to 0..1.
uniform mat4 uVMatrix4;  // view matrix (ShaderProgram.SetViewMatrix)

varying vec3 fragNorm;

void main()
{
  vec3 n = vec3(uVMatrix4 * vec4(fragNorm, 0.0));
  if (length(n) > 0.0) n = normalize(n);
  gl_FragColor = vec4(n * 0.5 + 0.5, 1.0);
}
