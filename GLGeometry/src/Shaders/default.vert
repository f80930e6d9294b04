#version 110

// Vertex shader of the model shaders (default, phong, orennayar, cell, nolight, falloff, normal,
// depthnormal, selection, uvcoord, shadow*): GLMesh feeds aVertex, aNormal and aTexCoord at
// attribute locations 0, 1 and 2; immediate-mode vertices (Draw.Vertex) come as attribute 0.
attribute vec3 aVertex;
attribute vec3 aNormal;
attribute vec2 aTexCoord;

uniform mat4 uMMatrix4;   // model matrix (ShaderProgram.SetModelMatrix)
uniform mat4 uPVMatrix4;  // projection * view (ShaderProgram.SetProjectionViewMatrix)

varying vec3 fragPos;     // world position
varying vec3 fragNorm;    // world normal
varying vec2 texCoord;

void main()
{
  vec4 p = uMMatrix4 * vec4(aVertex, 1.0);
  fragPos = p.xyz;
  fragNorm = vec3(uMMatrix4 * vec4(aNormal, 0.0));
  texCoord = aTexCoord;
  gl_Position = uPVMatrix4 * p;
}
