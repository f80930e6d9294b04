#version 110

// Hard shadows: drawn from the camera, writes how much each point is shadowed: uReduction where
// the light's depth-normal map (depth in alpha, unit 4) holds something nearer to the light by
// more than uBias, else 0. The result is grey, alpha 1.
uniform mat4 uLPVMatrix4;     // the light's projection * view (SpotLight.ApplyToShader)
uniform sampler2D uTexture4;  // the light's depth-normal map
uniform float uBias;
uniform float uReduction;

varying vec3 fragPos;

void main()
{
  float s = 0.0;
  vec4 lp = uLPVMatrix4 * vec4(fragPos, 1.0);
  if (lp.w > 0.0)
  {
    vec3 ndc = lp.xyz / lp.w;
    vec2 uv = ndc.xy * 0.5 + 0.5;
    float depth = ndc.z * 0.5 + 0.5;
    // Points outside the light's view get no shadow.
    if (uv.x >= 0.0 && uv.x <= 1.0 && uv.y >= 0.0 && uv.y <= 1.0 && texture2D(uTexture4, uv).a + uBias < depth)
      s = uReduction;
  }
  gl_FragColor = vec4(s, s, s, 1.0);
}
