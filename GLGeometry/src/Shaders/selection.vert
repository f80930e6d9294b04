#version 110

// Selection drawing: only the position matters (GLSelectionEngine draws each selectable's ID).
attribute vec3 aVertex;

uniform mat4 uMMatrix4;   // model matrix
uniform mat4 uPVMatrix4;  // projection * view, with the pick matrix in front

void main()
{
  gl_Position = uPVMatrix4 * (uMMatrix4 * vec4(aVertex, 1.0));
}
