#version 110

// Field slices of the voxel volume. MLVolumeSprite (RenderField, RenderSection,
// RenderZSection, RenderSectionTable) sends each quad corner as generic attribute 0
// (Draw.Vertex(0, x, y, z)); GLMesh binds that location to aVertex.
attribute vec3 aVertex;

uniform mat4 uMMatrix4;   // model matrix (ShaderProgram.SetModelMatrix)
uniform mat4 uPVMatrix4;  // projection * view (ShaderProgram.SetProjectionViewMatrix)
uniform mat4 uTMatrix4;   // world -> [0,1]^3 of the 3D texture (MLVolumeSprite.TextureMatrix)

varying vec3 fragPos;     // world position, for the light direction
varying vec3 texCoord;    // position inside the voxel texture

void main()
{
  vec4 p = uMMatrix4 * vec4(aVertex, 1.0);
  fragPos = p.xyz;
  texCoord = (uTMatrix4 * p).xyz;
  // For the context's clip plane, given in eye space like the fixed-function model view.
  gl_ClipVertex = gl_ModelViewMatrix * vec4(aVertex, 1.0);
  gl_Position = uPVMatrix4 * p;
}
