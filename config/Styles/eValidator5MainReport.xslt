<?xml version="1.0" encoding="utf-8"?>
<!-- Main validation report (eValidatorReport XML) as HTML: verdict, severities, context, panels, groups, checks and findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/eValidatorReport">
    <html>
      <head>
        <meta charset="utf-8"/>
        <title><xsl:value-of select="context/item[@i18n='__I18N_RPT_APPLICATION']"/> - <xsl:value-of select="results/@report_result_text"/></title>
        <style>
          body { font-family: sans-serif; font-size: 10pt; }
          table { border-collapse: collapse; margin: 4px 0; }
          td, th { border: 1px solid #999; padding: 2px 6px; text-align: left; vertical-align: top; }
          .group { margin-left: 12px; border-left: 4px solid; padding-left: 6px; }
          .check { margin: 6px 0 6px 12px; }
          .info { color: #555; }
        </style>
      </head>
      <body>
        <h1>
          <xsl:value-of select="context/item[@i18n='__I18N_RPT_HEADER_TITLE']"/>
          <xsl:if test="normalize-space(context/item[@i18n='__I18N_RPT_HEADER_TITLE']) = ''"><xsl:value-of select="context/item[@i18n='__I18N_RPT_APPLICATION']"/></xsl:if>
        </h1>
        <h2 class="verdict" style="color:{results/@reportcolor_toplevel}"><xsl:value-of select="results/@report_result_text"/></h2>
        <table class="severities">
          <xsl:for-each select="results/severity">
            <tr><td style="background-color:{@reportcolor}">&#160;&#160;</td><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@count"/></td></tr>
          </xsl:for-each>
        </table>
        <table class="context">
          <xsl:for-each select="context/item[normalize-space(.) != '' and @i18n != '__I18N_RPT_LOGO_BASE64' and @i18n != '__I18N_RPT_STYLESHEET_MAIN']">
            <tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
          </xsl:for-each>
        </table>
        <xsl:apply-templates select="panel"/>
        <xsl:apply-templates select="group[not(@visible='false')]"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="panel">
    <div class="panel">
      <h3><xsl:value-of select="title"/></h3>
      <xsl:for-each select="section">
        <h4><xsl:value-of select="title"/></h4>
        <table>
          <xsl:for-each select="table/tr">
            <tr><xsl:for-each select="th|td"><td style="{@style}"><xsl:value-of select="."/></td></xsl:for-each></tr>
          </xsl:for-each>
        </table>
      </xsl:for-each>
      <xsl:apply-templates select="panel"/>
    </div>
  </xsl:template>

  <xsl:template match="group">
    <div class="group" id="{id}" style="border-color:{results/@reportcolor}">
      <h3><xsl:value-of select="name"/></h3>
      <div class="group-results">
        <xsl:for-each select="results/severity[@count &gt; 0]">
          <span style="color:{@reportcolor}"><xsl:value-of select="@name"/>: <xsl:value-of select="@count"/></span>&#160;
        </xsl:for-each>
      </div>
      <xsl:apply-templates select="check[not(@visible='false')]|group[not(@visible='false')]"/>
    </div>
  </xsl:template>

  <xsl:template match="check">
    <div class="check" id="{id}">
      <b><xsl:value-of select="description"/></b>:
      <span class="result" style="color:{result/@reportcolor}">
        <xsl:choose>
          <xsl:when test="findings/count &gt; 0"><xsl:value-of select="result/@name"/> (<xsl:value-of select="findings/count"/>)</xsl:when>
          <xsl:when test="@ok_text"><xsl:value-of select="@ok_text"/></xsl:when>
          <xsl:when test="@completed='true'">OK</xsl:when>
          <xsl:otherwise>-</xsl:otherwise>
        </xsl:choose>
      </span>
      <xsl:if test="normalize-space(help) != ''"><div class="help"><xsl:value-of select="help"/></div></xsl:if>
      <xsl:for-each select="findings/subject">
        <div class="subject">
          <xsl:if test="infoonly"><xsl:attribute name="class">subject info</xsl:attribute></xsl:if>
          <i><xsl:value-of select="details"/></i>
          <table>
            <xsl:for-each select="finding">
              <tr>
                <xsl:choose>
                  <xsl:when test="column"><xsl:for-each select="column"><td><xsl:value-of select="."/></td></xsl:for-each></xsl:when>
                  <xsl:when test="link"><td><a href="{link/@href}" target="{link/@target}"><xsl:value-of select="link"/></a></td></xsl:when>
                  <xsl:otherwise><td><xsl:value-of select="."/></td></xsl:otherwise>
                </xsl:choose>
              </tr>
            </xsl:for-each>
          </table>
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
