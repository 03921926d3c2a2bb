<?xml version="1.0" encoding="utf-8"?>
<!-- Main stylesheet for the report generated from the report storage (new reporting): the same layout. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="eValidator5MainReport.xslt"/>
</xsl:stylesheet>
