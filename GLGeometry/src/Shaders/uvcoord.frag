#version 110

// The texture coordinates as red and green.
varying vec2 texCoord;

void main()
{
  gl_FragColor = vec4(texCoord, 0.0, 1.0);
}
