<?xml version="1.0" encoding="UTF-8"?>
<!-- OAI MARC (metadataPrefix oai_marc, wherever it sits) to MARCXML, one record an oai_marc element:
     the leader from its attributes (status, type, level, ctlType, charEnc, encLvl, catForm, lrRqrd),
     each fixfield a controlfield (the quotes around its value dropped), each varfield a datafield. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:oai_marc="http://www.openarchives.org/OAI/1.1/oai_marc"
    exclude-result-prefixes="oai_marc">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//oai_marc:oai_marc"/>
    </marc:collection>
  </xsl:template>

  <!-- An attribute that is missing takes the default after it: substring(concat(@a, 'x'), 1, 1). -->
  <xsl:template match="oai_marc:oai_marc">
    <marc:record>
      <marc:leader><xsl:value-of select="concat('00000', substring(concat(@status, 'n'), 1, 1), substring(concat(@type, 'a'), 1, 1),
          substring(concat(@level, 'm'), 1, 1), substring(concat(@ctlType, ' '), 1, 1), substring(concat(@charEnc, 'a'), 1, 1), '2200000',
          substring(concat(@encLvl, ' '), 1, 1), substring(concat(@catForm, ' '), 1, 1), substring(concat(@lrRqrd, ' '), 1, 1), '4500')"/></marc:leader>
      <xsl:for-each select="oai_marc:fixfield">
        <marc:controlfield tag="{@id}"><xsl:value-of select="translate(., '&quot;', '')"/></marc:controlfield>
      </xsl:for-each>
      <xsl:for-each select="oai_marc:varfield">
        <marc:datafield tag="{@id}" ind1="{substring(concat(@i1, ' '), 1, 1)}" ind2="{substring(concat(@i2, ' '), 1, 1)}">
          <xsl:for-each select="oai_marc:subfield">
            <marc:subfield code="{@label}"><xsl:value-of select="."/></marc:subfield>
          </xsl:for-each>
        </marc:datafield>
      </xsl:for-each>
    </marc:record>
  </xsl:template>
</xsl:stylesheet>
