<?xml version="1.0" encoding="UTF-8"?>
<!-- MARC21 MARCXML to UNIMARC MARCXML (the same slim schema and namespace), the core fields:
     leader, 001, 005; 008 to 100 (general processing data), 101 (language), 102 (country);
     020 to 010, 022 to 011, 050 to 680, 082 to 676; 100/110/111 to 700/710; 130/240 to 500;
     245 to 200 (ISBD punctuation dropped), 246 to 517, 250 to 205, 260/264 to 210, 300 to 215,
     490 to 225; 500, 504, 505, 520 to 300, 320, 327, 330; 600, 610, 630, 650, 651, 653 to 600,
     601, 605, 606, 607, 610; 700 to 701, 710/711 to 711; 856 copied. Other fields are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim" exclude-result-prefixes="marc">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <marc:collection xmlns:marc="http://www.loc.gov/MARC21/slim">
      <xsl:apply-templates select="//marc:record"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="f008" select="marc:controlfield[@tag='008']"/>
    <marc:record>
      <marc:leader><xsl:value-of select="concat(substring(concat(marc:leader, '                        '), 1, 9), ' 2200000 i 450 ')"/></marc:leader>
      <xsl:copy-of select="marc:controlfield[@tag='001' or @tag='005']"/>
      <xsl:apply-templates select="marc:datafield[@tag='020' or @tag='022']"/>
      <xsl:if test="$f008">
        <xsl:variable name="yy" select="substring($f008, 1, 2)"/>
        <xsl:variable name="century"><xsl:choose><xsl:when test="number($yy) &lt; 50">20</xsl:when><xsl:otherwise>19</xsl:otherwise></xsl:choose></xsl:variable>
        <marc:datafield tag="100" ind1=" " ind2=" ">
          <marc:subfield code="a"><xsl:value-of select="concat($century, substring($f008, 1, 6), 'd', substring(concat(substring($f008, 8, 4), '    '), 1, 4), '    ', 'u  ', 'y0', 'eng', 'y', '50  ', '    ', 'ba')"/></marc:subfield>
        </marc:datafield>
      </xsl:if>
      <xsl:choose>
        <xsl:when test="marc:datafield[@tag='041']">
          <marc:datafield tag="101" ind1="0" ind2=" ">
            <xsl:for-each select="marc:datafield[@tag='041']/marc:subfield[@code='a']">
              <marc:subfield code="a"><xsl:value-of select="."/></marc:subfield>
            </xsl:for-each>
          </marc:datafield>
        </xsl:when>
        <xsl:when test="string-length(normalize-space(substring($f008, 36, 3))) = 3">
          <marc:datafield tag="101" ind1="0" ind2=" ">
            <marc:subfield code="a"><xsl:value-of select="substring($f008, 36, 3)"/></marc:subfield>
          </marc:datafield>
        </xsl:when>
      </xsl:choose>
      <xsl:if test="string-length(normalize-space(substring($f008, 16, 3))) &gt; 0">
        <marc:datafield tag="102" ind1=" " ind2=" ">
          <marc:subfield code="a"><xsl:value-of select="normalize-space(substring($f008, 16, 3))"/></marc:subfield>
        </marc:datafield>
      </xsl:if>
      <xsl:apply-templates select="marc:datafield[@tag='245']"/>
      <xsl:apply-templates select="marc:datafield[@tag='250' or @tag='260' or @tag='264' or @tag='300' or @tag='490']"/>
      <xsl:apply-templates select="marc:datafield[@tag='500' or @tag='504' or @tag='505' or @tag='520']"/>
      <xsl:apply-templates select="marc:datafield[@tag='130' or @tag='240' or @tag='246']"/>
      <xsl:apply-templates select="marc:datafield[@tag='600' or @tag='610' or @tag='630' or @tag='650' or @tag='651' or @tag='653']"/>
      <xsl:apply-templates select="marc:datafield[@tag='082' or @tag='050']"/>
      <xsl:apply-templates select="marc:datafield[@tag='100' or @tag='110' or @tag='111' or @tag='700' or @tag='710' or @tag='711']"/>
      <xsl:apply-templates select="marc:datafield[@tag='856']"/>
    </marc:record>
  </xsl:template>

  <xsl:template match="marc:datafield"/>

  <!-- one subfield, left out when empty -->
  <xsl:template name="sf">
    <xsl:param name="code"/>
    <xsl:param name="value"/>
    <xsl:if test="string-length($value) &gt; 0">
      <marc:subfield code="{$code}"><xsl:value-of select="$value"/></marc:subfield>
    </xsl:if>
  </xsl:template>

  <!-- drops ISBD punctuation (' /', ' :', ' ;', ' =', ',' and, unless $dots is false, a final '.') at the end of a value -->
  <xsl:template name="trim">
    <xsl:param name="s"/>
    <xsl:param name="dots" select="true()"/>
    <xsl:variable name="t" select="normalize-space($s)"/>
    <xsl:variable name="last" select="substring($t, string-length($t), 1)"/>
    <xsl:choose>
      <xsl:when test="string-length($t) &gt; 1 and (contains('/:;=,+', $last) or ($dots and $last = '.'))">
        <xsl:call-template name="trim"><xsl:with-param name="s" select="substring($t, 1, string-length($t) - 1)"/><xsl:with-param name="dots" select="$dots"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$t"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- copies the subfields, renaming codes: $map is a list of 'from=to' pairs, e.g. ' a=a b=e ' -->
  <xsl:template name="subfields">
    <xsl:param name="map"/>
    <xsl:param name="trim" select="false()"/>
    <xsl:param name="dots" select="true()"/>
    <xsl:for-each select="marc:subfield">
      <xsl:variable name="to" select="substring(substring-after($map, concat(' ', @code, '=')), 1, 1)"/>
      <xsl:if test="string-length($to) = 1">
        <xsl:choose>
          <xsl:when test="$trim">
            <xsl:call-template name="sf">
              <xsl:with-param name="code" select="$to"/>
              <xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="."/><xsl:with-param name="dots" select="$dots"/></xsl:call-template></xsl:with-param>
            </xsl:call-template>
          </xsl:when>
          <xsl:otherwise>
            <xsl:call-template name="sf"><xsl:with-param name="code" select="$to"/><xsl:with-param name="value" select="."/></xsl:call-template>
          </xsl:otherwise>
        </xsl:choose>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='020']">
    <marc:datafield tag="010" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a q=b c=d z=z '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='022']">
    <marc:datafield tag="011" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a y=y z=z '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='050']">
    <marc:datafield tag="680" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=b '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='082']">
    <marc:datafield tag="676" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a 2=v '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='245']">
    <marc:datafield tag="200" ind1="1" ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a h=b b=e c=f n=h p=i '"/><xsl:with-param name="trim" select="true()"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='246']">
    <marc:datafield tag="517" ind1="1" ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=e '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='130' or @tag='240']">
    <marc:datafield tag="500" ind1="1" ind2="0"><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a l=w '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='250']">
    <marc:datafield tag="205" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=f '"/><xsl:with-param name="trim" select="true()"/><xsl:with-param name="dots" select="false()"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='260' or @tag='264']">
    <marc:datafield tag="210" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=c c=d '"/><xsl:with-param name="trim" select="true()"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='300']">
    <marc:datafield tag="215" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=c c=d e=e '"/><xsl:with-param name="trim" select="true()"/><xsl:with-param name="dots" select="false()"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='490']">
    <marc:datafield tag="225" ind1="2" ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a v=v x=x '"/><xsl:with-param name="trim" select="true()"/><xsl:with-param name="dots" select="false()"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='500' or @tag='504' or @tag='505' or @tag='520']">
    <xsl:variable name="to">
      <xsl:choose>
        <xsl:when test="@tag='500'">300</xsl:when>
        <xsl:when test="@tag='504'">320</xsl:when>
        <xsl:when test="@tag='505'">327</xsl:when>
        <xsl:otherwise>330</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <marc:datafield tag="{$to}" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='600' or @tag='610' or @tag='630' or @tag='650' or @tag='651' or @tag='653']">
    <xsl:variable name="to">
      <xsl:choose>
        <xsl:when test="@tag='600'">600</xsl:when>
        <xsl:when test="@tag='610'">601</xsl:when>
        <xsl:when test="@tag='630'">605</xsl:when>
        <xsl:when test="@tag='650'">606</xsl:when>
        <xsl:when test="@tag='651'">607</xsl:when>
        <xsl:otherwise>610</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <marc:datafield tag="{$to}" ind1=" " ind2=" ">
      <xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=b d=f x=x z=y y=z v=j 2=2 '"/><xsl:with-param name="trim" select="true()"/></xsl:call-template>
      <xsl:if test="@ind2='0' and not(marc:subfield[@code='2'])"><marc:subfield code="2">lcsh</marc:subfield></xsl:if>
    </marc:datafield>
  </xsl:template>

  <!-- names: 'Surname, Forenames' becomes $a Surname $b Forenames -->
  <xsl:template name="name">
    <xsl:for-each select="marc:subfield">
      <xsl:choose>
        <xsl:when test="@code='a' and contains(., ', ')">
          <marc:subfield code="a"><xsl:value-of select="substring-before(., ', ')"/></marc:subfield>
          <xsl:call-template name="sf"><xsl:with-param name="code" select="'b'"/><xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="substring-after(., ', ')"/></xsl:call-template></xsl:with-param></xsl:call-template>
        </xsl:when>
        <xsl:when test="@code='a'">
          <xsl:call-template name="sf"><xsl:with-param name="code" select="'a'"/><xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="."/></xsl:call-template></xsl:with-param></xsl:call-template>
        </xsl:when>
        <xsl:when test="@code='d'"><xsl:call-template name="sf"><xsl:with-param name="code" select="'f'"/><xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="."/></xsl:call-template></xsl:with-param></xsl:call-template></xsl:when>
        <xsl:when test="@code='c'"><xsl:call-template name="sf"><xsl:with-param name="code" select="'c'"/><xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="."/></xsl:call-template></xsl:with-param></xsl:call-template></xsl:when>
        <xsl:when test="@code='q'"><xsl:call-template name="sf"><xsl:with-param name="code" select="'g'"/><xsl:with-param name="value" select="."/></xsl:call-template></xsl:when>
        <xsl:when test="@code='b'"><xsl:call-template name="sf"><xsl:with-param name="code" select="'b'"/><xsl:with-param name="value"><xsl:call-template name="trim"><xsl:with-param name="s" select="."/></xsl:call-template></xsl:with-param></xsl:call-template></xsl:when>
        <xsl:when test="@code='4'"><marc:subfield code="4"><xsl:value-of select="."/></marc:subfield></xsl:when>
      </xsl:choose>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='100' or @tag='700']">
    <xsl:variable name="to"><xsl:choose><xsl:when test="@tag='100'">700</xsl:when><xsl:otherwise>701</xsl:otherwise></xsl:choose></xsl:variable>
    <xsl:variable name="i2"><xsl:choose><xsl:when test="@ind1='0'">0</xsl:when><xsl:otherwise>1</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1=" " ind2="{$i2}"><xsl:call-template name="name"/></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='110' or @tag='111' or @tag='710' or @tag='711']">
    <xsl:variable name="to"><xsl:choose><xsl:when test="@tag='110' or @tag='111'">710</xsl:when><xsl:otherwise>711</xsl:otherwise></xsl:choose></xsl:variable>
    <xsl:variable name="i1"><xsl:choose><xsl:when test="@tag='111' or @tag='711'">1</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1="{$i1}" ind2="2"><xsl:call-template name="name"/></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='856']">
    <xsl:copy-of select="."/>
  </xsl:template>
</xsl:stylesheet>
