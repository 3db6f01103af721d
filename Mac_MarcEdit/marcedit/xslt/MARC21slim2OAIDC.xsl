<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML to simple Dublin Core (oai_dc), one oai_dc:dc a record inside one wrapper:
     245 title, 100/110/111 creator, 700/710/711 contributor, 260/264 publisher and date,
     600/610/630/650/651/653 subject, 500/520 description, 020/022/856 identifier, 008 language,
     leader/06 type. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:oai_dc="http://www.openarchives.org/OAI/2.0/oai_dc/"
    xmlns:dc="http://purl.org/dc/elements/1.1/"
    exclude-result-prefixes="marc">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <oai_dc:dcCollection>
      <xsl:apply-templates select="//marc:record"/>
    </oai_dc:dcCollection>
  </xsl:template>

  <xsl:template name="clean">
    <xsl:param name="s"/>
    <xsl:variable name="t" select="normalize-space($s)"/>
    <xsl:variable name="last" select="substring($t, string-length($t), 1)"/>
    <xsl:choose>
      <xsl:when test="string-length($t) &gt; 1 and contains('/:;=,.', $last)">
        <xsl:call-template name="clean"><xsl:with-param name="s" select="substring($t, 1, string-length($t) - 1)"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$t"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="marc:record">
    <oai_dc:dc>
      <xsl:for-each select="marc:datafield[@tag='245']">
        <dc:title><xsl:call-template name="clean"><xsl:with-param name="s"><xsl:for-each select="marc:subfield[@code='a' or @code='b' or @code='n' or @code='p']"><xsl:if test="position() &gt; 1"><xsl:text> </xsl:text></xsl:if><xsl:value-of select="."/></xsl:for-each></xsl:with-param></xsl:call-template></dc:title>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='100' or @tag='110' or @tag='111']">
        <dc:creator><xsl:call-template name="clean"><xsl:with-param name="s" select="marc:subfield[@code='a']"/></xsl:call-template></dc:creator>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='700' or @tag='710' or @tag='711']">
        <dc:contributor><xsl:call-template name="clean"><xsl:with-param name="s" select="marc:subfield[@code='a']"/></xsl:call-template></dc:contributor>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='600' or @tag='610' or @tag='630' or @tag='650' or @tag='651' or @tag='653']">
        <dc:subject><xsl:call-template name="clean"><xsl:with-param name="s"><xsl:for-each select="marc:subfield[@code='a' or @code='x' or @code='y' or @code='z' or @code='v']"><xsl:if test="position() &gt; 1"><xsl:text>--</xsl:text></xsl:if><xsl:call-template name="clean"><xsl:with-param name="s" select="."/></xsl:call-template></xsl:for-each></xsl:with-param></xsl:call-template></dc:subject>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='520' or @tag='500']">
        <dc:description><xsl:value-of select="marc:subfield[@code='a']"/></dc:description>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='260' or @tag='264']/marc:subfield[@code='b']">
        <dc:publisher><xsl:call-template name="clean"><xsl:with-param name="s" select="."/></xsl:call-template></dc:publisher>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='260' or @tag='264']/marc:subfield[@code='c']">
        <dc:date><xsl:call-template name="clean"><xsl:with-param name="s" select="."/></xsl:call-template></dc:date>
      </xsl:for-each>
      <xsl:choose>
        <xsl:when test="substring(marc:leader, 7, 1) = 'a' or substring(marc:leader, 7, 1) = 't'"><dc:type>text</dc:type></xsl:when>
        <xsl:when test="substring(marc:leader, 7, 1) = 'e' or substring(marc:leader, 7, 1) = 'f'"><dc:type>cartographic</dc:type></xsl:when>
        <xsl:when test="substring(marc:leader, 7, 1) = 'j' or substring(marc:leader, 7, 1) = 'i'"><dc:type>sound recording</dc:type></xsl:when>
        <xsl:when test="substring(marc:leader, 7, 1) = 'g' or substring(marc:leader, 7, 1) = 'k'"><dc:type>image</dc:type></xsl:when>
        <xsl:when test="substring(marc:leader, 7, 1) = 'm'"><dc:type>software, multimedia</dc:type></xsl:when>
      </xsl:choose>
      <xsl:for-each select="marc:datafield[@tag='020' or @tag='022']/marc:subfield[@code='a']">
        <dc:identifier><xsl:value-of select="normalize-space(.)"/></dc:identifier>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='856']/marc:subfield[@code='u']">
        <dc:identifier><xsl:value-of select="."/></dc:identifier>
      </xsl:for-each>
      <xsl:variable name="lang" select="normalize-space(substring(marc:controlfield[@tag='008'], 36, 3))"/>
      <xsl:if test="string-length($lang) = 3">
        <dc:language><xsl:value-of select="$lang"/></dc:language>
      </xsl:if>
    </oai_dc:dc>
  </xsl:template>
</xsl:stylesheet>
