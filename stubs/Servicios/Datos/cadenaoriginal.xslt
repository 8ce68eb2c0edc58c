<?xml version="1.0" encoding="UTF-8"?>
<!-- Original string of a return: ||v1|v2|...|| of its values in order, all but the signature (49). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:template match="/">
    <xsl:text>|</xsl:text>
    <xsl:for-each select="declaracion/entidad/propiedad[@claveinformativa != '49']">
      <xsl:text>|</xsl:text>
      <xsl:value-of select="normalize-space(.)"/>
    </xsl:for-each>
    <xsl:text>||</xsl:text>
  </xsl:template>
</xsl:stylesheet>
