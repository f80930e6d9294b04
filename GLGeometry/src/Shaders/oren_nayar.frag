#version 110

// Oren-Nayar shading: uColor lit as a rough diffuse surface (roughness 0.3) by the light at
// uLightPosition (world coordinates), worked out in eye space; both faces are lit.
uniform vec4 uColor;          // Draw.Color / material uniforms
uniform vec3 uLightPosition;  // SpotLight.ApplyToShader
uniform mat4 uVMatrix4;       // view matrix (ShaderProgram.SetViewMatrix)

varying vec3 fragPos;
varying vec3 fragNorm;

const float sigma2 = 0.09;    // roughness squared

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
  if (dot(n, v) < 0.0) n = -n;

  float nl = dot(n, l);
  float nv = dot(n, v);
  float a = 1.0 - 0.5 * sigma2 / (sigma2 + 0.33);
  float b = 0.45 * sigma2 / (sigma2 + 0.09);
  float thetaI = acos(clamp(nl, -1.0, 1.0));
  float thetaR = acos(clamp(nv, -1.0, 1.0));
  float alpha = max(thetaI, thetaR);
  float beta = min(min(thetaI, thetaR), 1.5);
  // Cosine of the azimuth between light and view, both projected on the tangent plane.
  vec3 lt = l - n * nl;
  vec3 vt = v - n * nv;
  float gamma = 0.0;
  if (length(lt) > 0.0001 && length(vt) > 0.0001)
    gamma = dot(normalize(lt), normalize(vt));
  float diffuse = max(nl, 0.0) * (a + b * max(gamma, 0.0) * sin(alpha) * tan(beta));
  gl_FragColor = vec4(uColor.rgb * (0.25 + 0.75 * diffuse), uColor.a);
}
