#version 110

attribute vec3 position;
varying vec3 fragPos;
attribute vec3 normal;
varying vec3 fragNorm;
uniform mat4 model;
uniform mat4 view;
uniform mat4 projection;
varying vec3 cPos;
varying vec3 cNorm;
//Optional for gpu clip
uniform vec4 uClipPlane;
//end gpuclip
void main()
{
 	//mat4 mvp = projection * view;
 	//mat3 normalMat = transpose(inverse(mat3(model)));
	int idx = 0;
 	cNorm = (projection[idx]*view[idx]*normal).xyz ;
 	cPos = (projection[idx]*view[idx]*position).xyz ;

 	//normalDirCS = vec3(mvp * vec4(normalDir, 0.0));	
 	//vertexPositionCS = vec4(100.0, 1.0, 2.0 , 3.0)   	
 	//vertexPositionCS = mvp * vertexPosition;  	
 	gl_Position = projection * view * model * vec4(position, 1.0);
}
