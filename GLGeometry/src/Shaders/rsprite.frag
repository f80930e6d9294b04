#version 110

// Sprite colour: uColor times the sprite's texture (Draw.Sprite binds it at unit 0).
uniform vec4 uColor;
uniform sampler2D uTexture0;

varying vec2 texCoord;

void main()
{
  gl_FragColor = uColor * texture2D(uTexture0, texCoord);
}
