// A point cloud's points: position and colour per point, drawn at pointSize pixels.
#version 120
attribute vec3 positionAtt;
attribute vec4 colorAtt;
uniform mat4 modelViewMatrix;
uniform mat4 projectionMatrix;
uniform float pointSize;
varying vec4 color;

void main()
{
    color = colorAtt;
    gl_PointSize = pointSize;
    gl_Position = projectionMatrix * modelViewMatrix * vec4(positionAtt, 1.0);
}
