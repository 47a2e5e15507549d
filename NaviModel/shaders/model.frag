// Lit by a light along the view direction (lightPos); colours from the material (ambCol, difCol, specCol,
// shine) or, with disabledMaterial, from the vertices; a texture replaces the diffuse colour when active.
#version 120
uniform float ViewPosX, ViewPosY, ViewPosZ;
uniform float lightPosX, lightPosY, lightPosZ;
uniform vec4 ambCol;
uniform vec4 difCol;
uniform vec4 specCol;
uniform float shine;
uniform int disabledMaterial;
uniform int activeTexture;
uniform sampler2D texture0;
varying vec3 normal;
varying vec2 uv;
varying vec4 diff;
varying vec4 amb;
varying vec4 spec;

void main()
{
    vec4 a = disabledMaterial == 1 ? amb : ambCol;
    vec4 d = disabledMaterial == 1 ? diff : difCol;
    vec4 s = disabledMaterial == 1 ? spec : specCol;
    if (activeTexture == 1)
        d = texture2D(texture0, uv);
    vec3 l = normalize(-vec3(lightPosX, lightPosY, lightPosZ));
    vec3 n = length(normal) > 0.0 ? normalize(normal) : l;
    float lambert = abs(dot(n, l));
    float highlight = shine > 0.0 ? pow(lambert, shine) : 0.0;
    gl_FragColor = vec4(0.3 * a.rgb + 0.7 * lambert * d.rgb + highlight * s.rgb, d.a);
}
