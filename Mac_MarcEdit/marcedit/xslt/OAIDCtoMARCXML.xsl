<?xml version="1.0" encoding="UTF-8"?>
<!-- Simple Dublin Core (oai_dc:dc, wherever it sits: an OAI-PMH response or a plain file) to
     MARCXML, one record a dc element: title 245, first creator 100 and the others 700,
     contributor 700, publisher and date 260 (year also in 008), description 520, subject 653,
     identifier 856 (URLs) or 024, language 008/35-37 and 546, type 655, rights 540, coverage 500. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:oai_dc="http://www.openarchives.org/OAI/2.0/oai_dc/"
    xmlns:dc="http://purl.org/dc/elements/1.1/"
    exclude-result-prefixes="oai_dc dc">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//oai_dc:dc"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="oai_dc:dc">
    <xsl:variable name="year">
      <xsl:variable name="d" select="translate(dc:date[1], translate(dc:date[1], '0123456789', ''), '')"/>
      <xsl:choose>
        <xsl:when test="string-length($d) &gt;= 4"><xsl:value-of select="substring($d, 1, 4)"/></xsl:when>
        <xsl:otherwise>uuuu</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="lang">
      <xsl:choose>
        <xsl:when test="string-length(normalize-space(dc:language[1])) = 3"><xsl:value-of select="normalize-space(dc:language[1])"/></xsl:when>
        <xsl:otherwise>und</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <marc:record>
      <marc:leader>00000nam a2200000 u 4500</marc:leader>
      <marc:controlfield tag="008"><xsl:value-of select="concat('000000s', $year, '    xx                  ', $lang, ' d')"/></marc:controlfield>
      <xsl:for-each select="dc:identifier[not(starts-with(., 'http'))]">
        <marc:datafield tag="024" ind1="8" ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:creator[1]">
        <marc:datafield tag="100" ind1="1" ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:title[1]">
        <xsl:variable name="i1"><xsl:choose><xsl:when test="../dc:creator">1</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></xsl:variable>
        <marc:datafield tag="245" ind1="{$i1}" ind2="0"><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:if test="dc:publisher or dc:date">
        <marc:datafield tag="260" ind1=" " ind2=" ">
          <xsl:for-each select="dc:publisher[1]"><marc:subfield code="b"><xsl:value-of select="normalize-space(.)"/></marc:subfield></xsl:for-each>
          <xsl:for-each select="dc:date[1]"><marc:subfield code="c"><xsl:value-of select="normalize-space(.)"/></marc:subfield></xsl:for-each>
        </marc:datafield>
      </xsl:if>
      <xsl:for-each select="dc:coverage">
        <marc:datafield tag="500" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:description">
        <marc:datafield tag="520" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:rights">
        <marc:datafield tag="540" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:language">
        <marc:datafield tag="546" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:subject">
        <marc:datafield tag="653" ind1=" " ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:type">
        <marc:datafield tag="655" ind1=" " ind2="4"><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:creator[position() &gt; 1] | dc:contributor">
        <marc:datafield tag="700" ind1="1" ind2=" "><marc:subfield code="a"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
      <xsl:for-each select="dc:identifier[starts-with(., 'http')]">
        <marc:datafield tag="856" ind1="4" ind2="0"><marc:subfield code="u"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
      </xsl:for-each>
    </marc:record>
  </xsl:template>
</xsl:stylesheet>
