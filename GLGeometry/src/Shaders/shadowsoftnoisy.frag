#version 130

// Noisy soft shadows: as shadowsoft (uBias, uSpread, uReduction, light's depth-normal map at
// unit 4), with the sample pattern turned by a different angle at each pixel, which trades the
// banding of a fixed pattern for fine noise that a blur pass smooths out.
uniform mat4 uLPVMatrix4;     // the light's projection * view (SpotLight.ApplyToShader)
uniform sampler2D uTexture4;  // the light's depth-normal map
uniform float uBias;
uniform vec2 uSpread;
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
    vec2 texel = 1.0 / max(vec2(textureSize(uTexture4, 0)), vec2(1.0));
    float angle = 6.2831853 * fract(sin(dot(gl_FragCoord.xy, vec2(12.9898, 78.233))) * 43758.5453);
    mat2 turn = mat2(cos(angle), sin(angle), -sin(angle), cos(angle));
    if (uv.x >= 0.0 && uv.x <= 1.0 && uv.y >= 0.0 && uv.y <= 1.0)
    {
      float blockers = 0.0;
      float sum = 0.0;
      for (int j = -2; j <= 2; j++)
        for (int i = -2; i <= 2; i++)
        {
          float z = texture2D(uTexture4, uv + turn * vec2(float(i), float(j)) * 0.5 * uSpread.x * texel).a;
          if (z + uBias < depth)
          {
            sum += z;
            blockers += 1.0;
          }
        }
      if (blockers > 0.0)
      {
        float radius = clamp((depth - sum / blockers) * uSpread.y, 1.0, max(uSpread.x, 1.0));
        float shadowed = 0.0;
        for (int j = -2; j <= 2; j++)
          for (int i = -2; i <= 2; i++)
          {
            float z = texture2D(uTexture4, uv + turn * vec2(float(i), float(j)) * 0.5 * radius * texel).a;
            if (z + uBias < depth) shadowed += 1.0;
          }
        s = shadowed / 25.0 * uReduction;
      }
    }
  }
  gl_FragColor = vec4(s, s, s, 1.0);
}
