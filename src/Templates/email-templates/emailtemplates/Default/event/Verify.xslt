<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/registration">
    <html>
      <head><title>Please confirm your registration for <xsl:value-of select="EVENTTITLE" /></title></head>
      <body>
        <p>Dear <xsl:value-of select="FIRSTNAME" />,</p>
        <p>please confirm your registration for <b><xsl:value-of select="EVENTTITLE" /></b> on <xsl:value-of select="EVENTDATE" />.</p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
