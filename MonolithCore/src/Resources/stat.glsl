#version 110

attribute vec3 position;
varying vec3 fragPos;
attribute vec3 normal;
varying vec3 fragNorm;
uniform mat4 model;
uniform mat4 view;
uniform mat4 projection;
//Optional for gpu clip
uniform vec4 uClipPlane;
//end gpuclip
void main()
{
  gl_ClipVertex = model*vec4(position, 1.0);
  gl_Position = projection * view * model * vec4(position, 1.0);
  fragPos = vec3(model * vec4(position, 1.0));
  fragNorm = vec3(model*vec4(normal,0.0));;
}
