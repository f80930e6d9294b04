#version 110

// Depth-normal map: the eye-space normal (mapped to 0..1) in rgb and the window depth (0..1) in
// alpha. The shadow shaders read the light's map of it, the edge shader the camera's; both at
// texture unit 4.
uniform mat4 uVMatrix4;  // view matrix (ShaderProgram.SetViewMatrix)

varying vec3 fragNorm;

void main()
{
  vec3 n = vec3(uVMatrix4 * vec4(fragNorm, 0.0));
  if (length(n) > 0.0) n = normalize(n);
  gl_FragColor = vec4(n * 0.5 + 0.5, gl_FragCoord.z);
}
