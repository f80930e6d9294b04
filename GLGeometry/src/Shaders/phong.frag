#version 110

// Phong shading: uColor with ambient, diffuse and specular light from the light at
// uLightPosition (world coordinates), worked out in eye space; both faces are lit.
uniform vec4 uColor;          // Draw.Color / material uniforms
uniform vec3 uLightPosition;  // SpotLight.ApplyToShader
uniform mat4 uVMatrix4;       // view matrix (ShaderProgram.SetViewMatrix)

varying vec3 fragPos;
varying vec3 fragNorm;

void main()
{
  float len = length(fragNorm);
  if (len <= 0.0)
  {
    gl_FragColor = uColor;
    return;
  }
  vec3 p = vec3(uVMatrix4 * vec4(fragPos, 1.0));
  vec3 n = normalize(vec3(uVMatrix4 * vec4(fragNorm / len, 0.0)));
  vec3 l = normalize(vec3(uVMatrix4 * vec4(uLightPosition, 1.0)) - p);
  vec3 v = normalize(-p);
  // The face turned away from the eye is lit as its front.
  if (dot(n, v) < 0.0) n = -n;
  float diffuse = max(dot(n, l), 0.0);
  float specular = 0.0;
  if (diffuse > 0.0)
    specular = pow(max(dot(reflect(-l, n), v), 0.0), 32.0);
  gl_FragColor = vec4(uColor.rgb * (0.25 + 0.75 * diffuse) + vec3(0.35 * specular), uColor.a);
}
