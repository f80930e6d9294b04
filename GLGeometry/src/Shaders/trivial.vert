#version 110

// Screen quad of the compositing passes (RenderingContext.DrawQuadNoDepth): QUADMesh is given
// in clip coordinates (-1..1) and drawn as it is; its texture coordinates (0..1) read the pass
// images at the same screen point.
attribute vec3 aVertex;
attribute vec2 aTexCoord;

varying vec2 texCoord;

void main()
{
  texCoord = aTexCoord;
  gl_Position = vec4(aVertex.xy, 0.0, 1.0);
}
