// A 3D model's meshes: positions, normals and texture coordinates, with per-vertex colours used when the
// material is switched off (disabledMaterial).
#version 120
attribute vec3 positionAtt;
attribute vec3 normalAtt;
attribute vec3 uvAtt;
attribute vec4 diffAtt;
attribute vec4 ambAtt;
attribute vec4 specAtt;
uniform mat4 modelViewMatrix;
uniform mat4 projectionMatrix;
varying vec3 normal;
varying vec2 uv;
varying vec4 diff;
varying vec4 amb;
varying vec4 spec;

void main()
{
    normal = normalAtt;
    uv = uvAtt.xy;
    diff = diffAtt;
    amb = ambAtt;
    spec = specAtt;
    gl_Position = projectionMatrix * modelViewMatrix * vec4(positionAtt, 1.0);
}
