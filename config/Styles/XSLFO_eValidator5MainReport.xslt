<?xml version="1.0" encoding="utf-8"?>
<!-- Main validation report (eValidatorReport XML) as XSL-FO for the PDF rendition: verdict, severities, context, groups, checks and findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:template match="/eValidatorReport">
    <fo:root>
      <fo:layout-master-set>
        <fo:simple-page-master master-name="page" page-height="29.7cm" page-width="21cm" margin="1.5cm">
          <fo:region-body/>
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="page">
        <fo:flow flow-name="xsl-region-body" font-family="sans-serif" font-size="9pt">
          <fo:block font-size="16pt" font-weight="bold" space-after="6pt">
            <xsl:value-of select="context/item[@i18n='__I18N_RPT_HEADER_TITLE']"/>
            <xsl:if test="normalize-space(context/item[@i18n='__I18N_RPT_HEADER_TITLE']) = ''"><xsl:value-of select="context/item[@i18n='__I18N_RPT_APPLICATION']"/></xsl:if>
          </fo:block>
          <fo:block font-size="14pt" font-weight="bold" space-after="6pt" color="{results/@reportcolor_toplevel}"><xsl:value-of select="results/@report_result_text"/></fo:block>
          <xsl:for-each select="results/severity">
            <fo:block><xsl:value-of select="@name"/>: <xsl:value-of select="@count"/></fo:block>
          </xsl:for-each>
          <fo:block space-before="6pt" space-after="6pt">
            <xsl:for-each select="context/item[normalize-space(.) != '' and @i18n != '__I18N_RPT_LOGO_BASE64' and @i18n != '__I18N_RPT_STYLESHEET_MAIN']">
              <fo:block><fo:inline font-weight="bold"><xsl:value-of select="@name"/>: </fo:inline><xsl:value-of select="."/></fo:block>
            </xsl:for-each>
          </fo:block>
          <xsl:apply-templates select="group[not(@visible='false')]"/>
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>

  <xsl:template match="group">
    <fo:block start-indent="{count(ancestor::group) * 8}pt" space-before="6pt">
      <fo:block font-size="11pt" font-weight="bold"><xsl:value-of select="name"/></fo:block>
      <xsl:apply-templates select="check[not(@visible='false')]|group[not(@visible='false')]"/>
    </fo:block>
  </xsl:template>

  <xsl:template match="check">
    <fo:block space-before="3pt">
      <fo:inline font-weight="bold"><xsl:value-of select="description"/>: </fo:inline>
      <xsl:choose>
        <xsl:when test="findings/count &gt; 0"><xsl:value-of select="result/@name"/> (<xsl:value-of select="findings/count"/>)</xsl:when>
        <xsl:when test="@ok_text"><xsl:value-of select="@ok_text"/></xsl:when>
        <xsl:when test="@completed='true'">OK</xsl:when>
        <xsl:otherwise>-</xsl:otherwise>
      </xsl:choose>
    </fo:block>
    <xsl:for-each select="findings/subject">
      <fo:block start-indent="{count(ancestor::group) * 8 + 8}pt" font-style="italic"><xsl:value-of select="details"/></fo:block>
      <xsl:for-each select="finding">
        <fo:block start-indent="{count(ancestor::group) * 8 + 16}pt">
          <xsl:choose>
            <xsl:when test="column"><xsl:for-each select="column"><xsl:value-of select="."/><xsl:if test="position() != last()"> | </xsl:if></xsl:for-each></xsl:when>
            <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
          </xsl:choose>
        </fo:block>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
