<?xml version="1.0" encoding="UTF-8"?>
<!-- UNIMARC MARCXML to MARC21 MARCXML, the core fields (the reverse of marc21xml2unimarc.xsl):
     leader, 001, 005; 100/101/102 to 008; 010 to 020, 011 to 022, 680 to 050, 676 to 082;
     700/710 to 100/110, 701/702 to 700, 711/712 to 710; 500 to 240; 200 to 245 (ISBD
     punctuation added), 517 to 246, 205 to 250, 210 to 260, 215 to 300, 225 to 490; 300, 320,
     327, 330 to 500, 504, 505, 520; 600, 601, 605, 606, 607, 610 to 600, 610, 630, 650, 651, 653;
     856 copied. Other fields are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim" exclude-result-prefixes="marc">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>
  <xsl:strip-space elements="*"/>

  <xsl:template match="/">
    <marc:collection xmlns:marc="http://www.loc.gov/MARC21/slim">
      <xsl:apply-templates select="//marc:record"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="g100" select="marc:datafield[@tag='100']/marc:subfield[@code='a']"/>
    <xsl:variable name="lang" select="marc:datafield[@tag='101']/marc:subfield[@code='a']"/>
    <xsl:variable name="place" select="marc:datafield[@tag='102']/marc:subfield[@code='a']"/>
    <marc:record>
      <marc:leader><xsl:value-of select="concat(substring(concat(marc:leader, '                        '), 1, 9), ' 2200000 a 4500')"/></marc:leader>
      <xsl:copy-of select="marc:controlfield[@tag='001' or @tag='005']"/>
      <xsl:if test="$g100 or $lang or $place">
        <xsl:variable name="entered"><xsl:choose><xsl:when test="string-length($g100) &gt;= 8"><xsl:value-of select="substring($g100, 3, 6)"/></xsl:when><xsl:otherwise>000000</xsl:otherwise></xsl:choose></xsl:variable>
        <xsl:variable name="date1" select="substring(concat(substring($g100, 10, 4), '    '), 1, 4)"/>
        <xsl:variable name="l"><xsl:choose><xsl:when test="string-length($lang) = 3"><xsl:value-of select="$lang"/></xsl:when><xsl:otherwise>und</xsl:otherwise></xsl:choose></xsl:variable>
        <xsl:variable name="p"><xsl:choose><xsl:when test="string-length($place) &gt; 0"><xsl:value-of select="substring(concat($place, '   '), 1, 3)"/></xsl:when><xsl:otherwise>xx </xsl:otherwise></xsl:choose></xsl:variable>
        <marc:controlfield tag="008"><xsl:value-of select="concat($entered, 's', $date1, '    ', $p, '                 ', $l, ' d')"/></marc:controlfield>
      </xsl:if>
      <xsl:apply-templates select="marc:datafield[@tag='010' or @tag='011']"/>
      <xsl:apply-templates select="marc:datafield[@tag='680' or @tag='676']"/>
      <xsl:apply-templates select="marc:datafield[@tag='700' or @tag='710']"/>
      <xsl:apply-templates select="marc:datafield[@tag='500']"/>
      <xsl:apply-templates select="marc:datafield[@tag='200']"/>
      <xsl:apply-templates select="marc:datafield[@tag='517' or @tag='205' or @tag='210' or @tag='215' or @tag='225']"/>
      <xsl:apply-templates select="marc:datafield[@tag='300' or @tag='320' or @tag='327' or @tag='330']"/>
      <xsl:apply-templates select="marc:datafield[@tag='600' or @tag='601' or @tag='605' or @tag='606' or @tag='607' or @tag='610']"/>
      <xsl:apply-templates select="marc:datafield[@tag='701' or @tag='702' or @tag='711' or @tag='712']"/>
      <xsl:apply-templates select="marc:datafield[@tag='856']"/>
    </marc:record>
  </xsl:template>

  <xsl:template match="marc:datafield"/>

  <xsl:template name="sf">
    <xsl:param name="code"/>
    <xsl:param name="value"/>
    <xsl:if test="string-length($value) &gt; 0">
      <marc:subfield code="{$code}"><xsl:value-of select="$value"/></marc:subfield>
    </xsl:if>
  </xsl:template>

  <!-- copies the subfields, renaming codes: $map is a list of 'from=to' pairs, e.g. ' a=a e=b ' -->
  <xsl:template name="subfields">
    <xsl:param name="map"/>
    <xsl:for-each select="marc:subfield">
      <xsl:variable name="to" select="substring(substring-after($map, concat(' ', @code, '=')), 1, 1)"/>
      <xsl:if test="string-length($to) = 1">
        <xsl:call-template name="sf"><xsl:with-param name="code" select="$to"/><xsl:with-param name="value" select="."/></xsl:call-template>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>

  <!-- ISBD punctuation: each value gets the mark that introduces the next subfield, the last a full stop -->
  <xsl:template name="isbd">
    <xsl:param name="map"/>
    <xsl:param name="final" select="'.'"/>
    <xsl:variable name="subs" select="marc:subfield[string-length(substring-after($map, concat(' ', @code, '='))) &gt; 0]"/>
    <xsl:for-each select="$subs">
      <xsl:variable name="to" select="substring(substring-after($map, concat(' ', @code, '=')), 1, 1)"/>
      <xsl:variable name="pos" select="position()"/>
      <xsl:variable name="nextcode" select="$subs[$pos + 1]/@code"/>
      <xsl:variable name="next" select="substring(substring-after($map, concat(' ', $nextcode, '=')), 1, 1)"/>
      <xsl:variable name="mark">
        <xsl:choose>
          <xsl:when test="not($nextcode) and substring(., string-length(.)) = '.'"></xsl:when>
          <xsl:when test="not($nextcode)"><xsl:value-of select="$final"/></xsl:when>
          <xsl:when test="$next='b' and $to='a' and ../@tag='200'"> :</xsl:when>
          <xsl:when test="$next='c' and ../@tag='200'"> /</xsl:when>
          <xsl:when test="$next='b' and ../@tag='210'"> :</xsl:when>
          <xsl:when test="$next='c' and ../@tag='210'">,</xsl:when>
          <xsl:when test="$next='b' and ../@tag='215'"> :</xsl:when>
          <xsl:when test="$next='c' and ../@tag='215'"> ;</xsl:when>
          <xsl:when test="$next='e' and ../@tag='215'"> +</xsl:when>
          <xsl:when test="$next='v' and ../@tag='225'"> ;</xsl:when>
          <xsl:when test="$next='n' or $next='p'">.</xsl:when>
          <xsl:otherwise></xsl:otherwise>
        </xsl:choose>
      </xsl:variable>
      <xsl:call-template name="sf"><xsl:with-param name="code" select="$to"/><xsl:with-param name="value" select="concat(., $mark)"/></xsl:call-template>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='010']">
    <marc:datafield tag="020" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=q d=c z=z '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='011']">
    <marc:datafield tag="022" ind1=" " ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a y=y z=z '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='680']">
    <marc:datafield tag="050" ind1=" " ind2="4"><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a b=b '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='676']">
    <marc:datafield tag="082" ind1="0" ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a v=2 '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='200']">
    <xsl:variable name="i1"><xsl:choose><xsl:when test="../marc:datafield[@tag='700' or @tag='710']">1</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="245" ind1="{$i1}" ind2="0"><xsl:call-template name="isbd"><xsl:with-param name="map" select="' a=a b=h e=b f=c h=n i=p '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='517']">
    <marc:datafield tag="246" ind1="3" ind2="0"><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a e=b '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='500']">
    <marc:datafield tag="240" ind1="1" ind2="0"><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a w=l '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='205']">
    <marc:datafield tag="250" ind1=" " ind2=" "><xsl:call-template name="isbd"><xsl:with-param name="map" select="' a=a f=b '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='210']">
    <marc:datafield tag="260" ind1=" " ind2=" "><xsl:call-template name="isbd"><xsl:with-param name="map" select="' a=a c=b d=c '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='215']">
    <marc:datafield tag="300" ind1=" " ind2=" "><xsl:call-template name="isbd"><xsl:with-param name="map" select="' a=a c=b d=c e=e '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='225']">
    <marc:datafield tag="490" ind1="0" ind2=" "><xsl:call-template name="isbd"><xsl:with-param name="map" select="' a=a v=v x=x '"/><xsl:with-param name="final" select="''"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='300' or @tag='320' or @tag='327' or @tag='330']">
    <xsl:variable name="to">
      <xsl:choose>
        <xsl:when test="@tag='300'">500</xsl:when>
        <xsl:when test="@tag='320'">504</xsl:when>
        <xsl:when test="@tag='327'">505</xsl:when>
        <xsl:otherwise>520</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="i1"><xsl:choose><xsl:when test="@tag='327'">0</xsl:when><xsl:otherwise><xsl:text> </xsl:text></xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1="{$i1}" ind2=" "><xsl:call-template name="subfields"><xsl:with-param name="map" select="' a=a '"/></xsl:call-template></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='600' or @tag='601' or @tag='605' or @tag='606' or @tag='607' or @tag='610']">
    <xsl:variable name="to">
      <xsl:choose>
        <xsl:when test="@tag='600'">600</xsl:when>
        <xsl:when test="@tag='601'">610</xsl:when>
        <xsl:when test="@tag='605'">630</xsl:when>
        <xsl:when test="@tag='606'">650</xsl:when>
        <xsl:when test="@tag='607'">651</xsl:when>
        <xsl:otherwise>653</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="thesaurus" select="marc:subfield[@code='2']"/>
    <xsl:variable name="i1"><xsl:choose><xsl:when test="@tag='600'">1</xsl:when><xsl:when test="@tag='601'">2</xsl:when><xsl:when test="@tag='605'">0</xsl:when><xsl:otherwise><xsl:text> </xsl:text></xsl:otherwise></xsl:choose></xsl:variable>
    <xsl:variable name="i2"><xsl:choose><xsl:when test="@tag='610'"><xsl:text> </xsl:text></xsl:when><xsl:when test="$thesaurus='lcsh' or not($thesaurus)">0</xsl:when><xsl:otherwise>7</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1="{$i1}" ind2="{$i2}">
      <xsl:for-each select="marc:subfield">
        <xsl:variable name="last" select="position() = last() or (position() = last() - 1 and ../marc:subfield[last()]/@code = '2')"/>
        <xsl:variable name="mark"><xsl:if test="$last and @code != '2' and ../@tag != '610'">.</xsl:if></xsl:variable>
        <xsl:choose>
          <xsl:when test="@code='a' and ../@tag='600' and ../marc:subfield[@code='b']"><marc:subfield code="a"><xsl:value-of select="concat(., ', ', ../marc:subfield[@code='b'])"/><xsl:choose><xsl:when test="../marc:subfield[@code='f']">,</xsl:when><xsl:otherwise><xsl:value-of select="$mark"/></xsl:otherwise></xsl:choose></marc:subfield></xsl:when>
          <xsl:when test="@code='b' and ../@tag='600'"/>
          <xsl:when test="@code='a' or @code='x' or @code='b'"><marc:subfield code="{@code}"><xsl:value-of select="concat(., $mark)"/></marc:subfield></xsl:when>
          <xsl:when test="@code='f'"><marc:subfield code="d"><xsl:value-of select="concat(., $mark)"/></marc:subfield></xsl:when>
          <xsl:when test="@code='y'"><marc:subfield code="z"><xsl:value-of select="concat(., $mark)"/></marc:subfield></xsl:when>
          <xsl:when test="@code='z'"><marc:subfield code="y"><xsl:value-of select="concat(., $mark)"/></marc:subfield></xsl:when>
          <xsl:when test="@code='j'"><marc:subfield code="v"><xsl:value-of select="concat(., $mark)"/></marc:subfield></xsl:when>
          <xsl:when test="@code='2' and $thesaurus != 'lcsh'"><marc:subfield code="2"><xsl:value-of select="."/></marc:subfield></xsl:when>
        </xsl:choose>
      </xsl:for-each>
    </marc:datafield>
  </xsl:template>

  <!-- names: $a Surname $b Forenames becomes 'Surname, Forenames' -->
  <xsl:template name="name">
    <xsl:variable name="personal" select="@tag = '700' or @tag = '701' or @tag = '702'"/>
    <xsl:variable name="hasmore" select="marc:subfield[@code='c' or @code='f']"/>
    <xsl:variable name="a">
      <xsl:value-of select="marc:subfield[@code='a']"/>
      <xsl:if test="marc:subfield[@code='b'] and $personal">, <xsl:value-of select="marc:subfield[@code='b']"/></xsl:if>
    </xsl:variable>
    <marc:subfield code="a"><xsl:value-of select="$a"/><xsl:choose><xsl:when test="$hasmore">,</xsl:when><xsl:otherwise>.</xsl:otherwise></xsl:choose></marc:subfield>
    <xsl:if test="marc:subfield[@code='b'] and not($personal)">
      <marc:subfield code="b"><xsl:value-of select="marc:subfield[@code='b']"/>.</marc:subfield>
    </xsl:if>
    <xsl:for-each select="marc:subfield[@code='c']"><marc:subfield code="c"><xsl:value-of select="."/>,</marc:subfield></xsl:for-each>
    <xsl:for-each select="marc:subfield[@code='g']"><marc:subfield code="q"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
    <xsl:for-each select="marc:subfield[@code='f']"><marc:subfield code="d"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
    <xsl:for-each select="marc:subfield[@code='4']"><marc:subfield code="4"><xsl:value-of select="."/></marc:subfield></xsl:for-each>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='700' or @tag='701' or @tag='702']">
    <xsl:variable name="to"><xsl:choose><xsl:when test="@tag='700'">100</xsl:when><xsl:otherwise>700</xsl:otherwise></xsl:choose></xsl:variable>
    <xsl:variable name="i1"><xsl:choose><xsl:when test="@ind2='0'">0</xsl:when><xsl:otherwise>1</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1="{$i1}" ind2=" "><xsl:call-template name="name"/></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='710' or @tag='711' or @tag='712']">
    <xsl:variable name="to"><xsl:choose><xsl:when test="@tag='710'">110</xsl:when><xsl:otherwise>710</xsl:otherwise></xsl:choose></xsl:variable>
    <marc:datafield tag="{$to}" ind1="2" ind2=" "><xsl:call-template name="name"/></marc:datafield>
  </xsl:template>

  <xsl:template match="marc:datafield[@tag='856']">
    <xsl:copy-of select="."/>
  </xsl:template>
</xsl:stylesheet>
