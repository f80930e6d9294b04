#version 110

// Points drawn between Draw.BeginPoints and Draw.End: the vertex (attribute 0) placed by the
// model and projection-view matrices.
attribute vec3 aVertex;

uniform mat4 uMMatrix4;   // model matrix
uniform mat4 uPVMatrix4;  // projection * view

void main()
{
  gl_Position = uPVMatrix4 * (uMMatrix4 * vec4(aVertex, 1.0));
}
