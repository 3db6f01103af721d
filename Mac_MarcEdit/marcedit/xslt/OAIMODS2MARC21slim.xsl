<?xml version="1.0" encoding="UTF-8"?>
<!-- MODS (metadataPrefix mods, wherever it sits) to MARCXML, one record a mods element:
     typeOfResource leader/06, originInfo's year and languageTerm code 008, identifier lccn 010, isbn 020,
     issn 022 and others but uri 024, first name 100 (110 corporate) and the others 700 (710),
     titleInfo 245 (nonSort counted in ind2; partNumber $n, partName $p; alternative 246), originInfo 260, subject 650 (651 when it starts
     with a geographic; topic $a/$x, geographic $a/$z, temporal $y, genre $v; ind2 7 and $2 for an authority but lcsh), location
     physicalLocation 852, url and identifier uri 856. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:mods="http://www.loc.gov/mods/v3"
    exclude-result-prefixes="mods">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//mods:mods"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="mods:mods">
    <xsl:variable name="type" select="normalize-space(mods:typeOfResource[1])"/>
    <xsl:variable name="d" select="translate(mods:originInfo/mods:dateIssued[1], translate(mods:originInfo/mods:dateIssued[1], '0123456789', ''), '')"/>
    <xsl:variable name="lang" select="normalize-space(mods:language/mods:languageTerm[@type='code'][1])"/>
    <marc:record>
      <marc:leader>
        <xsl:text>00000n</xsl:text>
        <xsl:choose>
          <xsl:when test="$type = 'cartographic'">e</xsl:when>
          <xsl:when test="$type = 'still image'">k</xsl:when>
          <xsl:otherwise>a</xsl:otherwise>
        </xsl:choose>
        <xsl:text>m a2200000 u 4500</xsl:text>
      </marc:leader>
      <marc:controlfield tag="008">
        <xsl:value-of select="concat('000000s', substring(concat(substring($d, 1, 4), 'uuuu'), 1, 4), '    xx                  ', substring(concat($lang, 'und'), 1, 3), ' d')"/>
      </marc:controlfield>
      <xsl:for-each select="mods:identifier[@type='lccn']">
        <marc:datafield tag="010" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:identifier[@type='isbn']">
        <marc:datafield tag="020" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:identifier[@type='issn']">
        <marc:datafield tag="022" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:identifier[not(@type='isbn' or @type='issn' or @type='uri' or @type='lccn')]">
        <marc:datafield tag="024" ind1="8" ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:name[1]">
        <xsl:call-template name="name"><xsl:with-param name="tag" select="'1'"/></xsl:call-template>
      </xsl:for-each>
      <xsl:for-each select="mods:titleInfo[not(@type)][1]">
        <marc:datafield tag="245" ind1="{count(../mods:name[1])}" ind2="{string-length(mods:nonSort)}">
          <marc:subfield code="a"><xsl:value-of select="concat(mods:nonSort, mods:title)"/></marc:subfield>
          <xsl:for-each select="mods:subTitle"><marc:subfield code="b"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
          <xsl:for-each select="mods:partNumber"><marc:subfield code="n"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
          <xsl:for-each select="mods:partName"><marc:subfield code="p"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
        </marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:titleInfo[@type='alternative']">
        <marc:datafield tag="246" ind1="3" ind2=" "><marc:subfield code="a"><xsl:value-of select="concat(mods:nonSort, mods:title)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:originInfo[mods:place or mods:publisher or mods:dateIssued][1]">
        <marc:datafield tag="260" ind1=" " ind2=" ">
          <xsl:for-each select="mods:place/mods:placeTerm[not(@type='code')]"><marc:subfield code="a"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
          <xsl:for-each select="mods:publisher"><marc:subfield code="b"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
          <xsl:for-each select="mods:dateIssued[1]"><marc:subfield code="c"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
        </marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:subject[mods:topic or mods:geographic or mods:temporal or mods:genre]">
        <marc:datafield tag="{650 + count(*[1][self::mods:geographic])}" ind1=" " ind2="{4 - 4 * count(@authority[. = 'lcsh']) + 3 * count(@authority[. != 'lcsh'])}">
          <xsl:for-each select="mods:topic | mods:geographic | mods:temporal | mods:genre">
            <xsl:variable name="code">
              <xsl:choose>
                <xsl:when test="position() = 1">a</xsl:when>
                <xsl:when test="self::mods:topic">x</xsl:when>
                <xsl:when test="self::mods:geographic">z</xsl:when>
                <xsl:when test="self::mods:temporal">y</xsl:when>
                <xsl:otherwise>v</xsl:otherwise>
              </xsl:choose>
            </xsl:variable>
            <marc:subfield code="{$code}"><xsl:value-of select="."/></marc:subfield>
          </xsl:for-each>
          <xsl:for-each select="@authority[. != 'lcsh']"><marc:subfield code="2"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
        </marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:name[position() &gt; 1]">
        <xsl:call-template name="name"><xsl:with-param name="tag" select="'7'"/></xsl:call-template>
      </xsl:for-each>
      <xsl:for-each select="mods:location/mods:physicalLocation">
        <marc:datafield tag="852" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="mods:location/mods:url | mods:identifier[@type='uri']">
        <marc:datafield tag="856" ind1="4" ind2="0"><marc:subfield code="u"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
    </marc:record>
  </xsl:template>

  <!-- A name: x00 with ind1 1 (personal) or x10 with ind1 2 (corporate); its nameParts joined in $a (a corporate name's later ones each $b), date parts $d. -->
  <xsl:template name="name">
    <xsl:param name="tag"/>
    <xsl:variable name="corporate" select="count(self::*[@type='corporate'])"/>
    <marc:datafield tag="{concat($tag, $corporate, '0')}" ind1="{1 + $corporate}" ind2=" ">
      <marc:subfield code="a"><xsl:for-each select="mods:namePart[not(@type='date')][$corporate = 0 or position() = 1]"><xsl:if test="position() &gt; 1">, </xsl:if><xsl:value-of select="."/></xsl:for-each></marc:subfield>
      <xsl:for-each select="mods:namePart[not(@type='date')][$corporate = 1 and position() &gt; 1]"><marc:subfield code="b"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
      <xsl:for-each select="mods:namePart[@type='date']"><marc:subfield code="d"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
    </marc:datafield>
  </xsl:template>
</xsl:stylesheet>
