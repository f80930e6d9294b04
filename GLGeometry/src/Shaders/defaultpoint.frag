#version 110

// Points in the plain drawing colour.
uniform vec4 uColor;  // Draw.Color

void main()
{
  gl_FragColor = uColor;
}
