#version 110

// Unlit: the plain colour.
uniform vec4 uColor;  // Draw.Color / material uniforms

void main()
{
  gl_FragColor = uColor;
}
