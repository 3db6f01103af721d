<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML (http://www.loc.gov/MARC21/slim) to MARC mnemonic text (.mrk, UTF-8):
     =LDR, =001 ... control fields, =245  10$a... data fields; blanks in the leader, control
     fields and indicators as '\', '$' in data as {dollar}, a blank line after each record. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <xsl:apply-templates select="//marc:record"/>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:text>=LDR  </xsl:text>
    <xsl:value-of select="translate(marc:leader, ' ', '\')"/>
    <xsl:text>&#13;&#10;</xsl:text>
    <xsl:apply-templates select="marc:controlfield|marc:datafield"/>
    <xsl:text>&#13;&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="marc:controlfield">
    <xsl:text>=</xsl:text>
    <xsl:value-of select="@tag"/>
    <xsl:text>  </xsl:text>
    <xsl:value-of select="translate(., ' ', '\')"/>
    <xsl:text>&#13;&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="marc:datafield">
    <xsl:text>=</xsl:text>
    <xsl:value-of select="@tag"/>
    <xsl:text>  </xsl:text>
    <xsl:call-template name="indicator"><xsl:with-param name="i" select="@ind1"/></xsl:call-template>
    <xsl:call-template name="indicator"><xsl:with-param name="i" select="@ind2"/></xsl:call-template>
    <xsl:for-each select="marc:subfield">
      <xsl:text>$</xsl:text>
      <xsl:value-of select="@code"/>
      <xsl:call-template name="dollar"><xsl:with-param name="s" select="."/></xsl:call-template>
    </xsl:for-each>
    <xsl:text>&#13;&#10;</xsl:text>
  </xsl:template>

  <xsl:template name="indicator">
    <xsl:param name="i"/>
    <xsl:choose>
      <xsl:when test="string-length($i) = 0 or $i = ' '">\</xsl:when>
      <xsl:otherwise><xsl:value-of select="substring($i, 1, 1)"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="dollar">
    <xsl:param name="s"/>
    <xsl:choose>
      <xsl:when test="contains($s, '$')">
        <xsl:value-of select="substring-before($s, '$')"/>
        <xsl:text>{dollar}</xsl:text>
        <xsl:call-template name="dollar"><xsl:with-param name="s" select="substring-after($s, '$')"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$s"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
