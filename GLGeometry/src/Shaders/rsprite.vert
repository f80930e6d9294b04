#version 110

// Sprite: the quad mesh drawn as a square facing the camera, centred on uPoint (model
// coordinates) with sides of uSize (world units). The quad's texture coordinates (0..1) give the
// corners, so its positions are not used.
attribute vec3 aVertex;
attribute vec2 aTexCoord;

uniform mat4 uMMatrix4;   // model matrix
uniform mat4 uVMatrix4;   // view matrix: its rows are the camera axes
uniform mat4 uPVMatrix4;  // projection * view
uniform vec3 uPoint;      // Draw.Sprite / Draw.SpriteInstance
uniform float uSize;

varying vec2 texCoord;

void main()
{
  vec2 corner = aTexCoord - 0.5;
  vec3 right = vec3(uVMatrix4[0][0], uVMatrix4[1][0], uVMatrix4[2][0]);
  vec3 up = vec3(uVMatrix4[0][1], uVMatrix4[1][1], uVMatrix4[2][1]);
  vec4 centre = uMMatrix4 * vec4(uPoint, 1.0);
  vec3 p = centre.xyz / centre.w + (right * corner.x + up * corner.y) * uSize;
  texCoord = aTexCoord;
  gl_Position = uPVMatrix4 * vec4(p, 1.0);
}
