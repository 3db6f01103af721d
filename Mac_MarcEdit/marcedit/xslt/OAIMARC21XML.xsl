<?xml version="1.0" encoding="UTF-8"?>
<!-- MARC21XML harvested over OAI-PMH (metadataPrefix marc21) to MARCXML: the MARCXML records of the
     response (wherever they sit) gathered into one collection, as they are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:copy-of select="//marc:record"/>
    </marc:collection>
  </xsl:template>
</xsl:stylesheet>
