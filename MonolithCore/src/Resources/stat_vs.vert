#version 110

// Statics results display: MLStatResultsVisualizer pushes this program and draws
// statica.VolumeSprite, whose slices come as generic attribute 0 (Draw.Vertex(0, x, y, z)).
attribute vec3 aVertex;

uniform mat4 uMMatrix4;   // model matrix (ShaderProgram.SetModelMatrix)
uniform mat4 uPVMatrix4;  // projection * view (ShaderProgram.SetProjectionViewMatrix)
uniform mat4 uTMatrix4;   // world -> [0,1]^3 of the result images (MLVolumeSprite.TextureMatrix)

varying vec3 fragPos;     // world position
varying vec3 texCoord;    // position inside the result images

void main()
{
  vec4 p = uMMatrix4 * vec4(aVertex, 1.0);
  fragPos = p.xyz;
  texCoord = (uTMatrix4 * p).xyz;
  gl_ClipVertex = gl_ModelViewMatrix * vec4(aVertex, 1.0);
  gl_Position = uPVMatrix4 * p;
}
