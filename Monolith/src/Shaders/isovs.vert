#version 110

// Iso-surface mesh (marching cubes of the shape channel), drawn through a RenderingMesh:
// GLMesh feeds aVertex, aNormal and aTexCoord at attribute locations 0, 1 and 2.
attribute vec3 aVertex;
attribute vec3 aNormal;

uniform mat4 uMMatrix4;   // model matrix (ShaderProgram.SetModelMatrix)
uniform mat4 uPVMatrix4;  // projection * view (ShaderProgram.SetProjectionViewMatrix)

varying vec3 fragPos;     // world position
varying vec3 fragNorm;    // world normal

void main()
{
  vec4 p = uMMatrix4 * vec4(aVertex, 1.0);
  fragPos = p.xyz;
  fragNorm = vec3(uMMatrix4 * vec4(aNormal, 0.0));
  gl_ClipVertex = gl_ModelViewMatrix * vec4(aVertex, 1.0);
  gl_Position = uPVMatrix4 * p;
}
