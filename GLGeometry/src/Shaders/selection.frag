#version 110

// Writes the selectable's ID, split into four bytes given as 0..1 values, into every covered
// pixel (GLSelectionEngine.RenderSelectable sets Index).
uniform vec4 Index;

void main()
{
  gl_FragColor = Index;
}
