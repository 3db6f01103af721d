<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML to MARC mnemonic text: the settings' default MARCXML stylesheet (xslt/marcxml);
     the mapping is the one of MARC21slim2Mnemonic.xsl. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="MARC21slim2Mnemonic.xsl"/>
</xsl:stylesheet>
