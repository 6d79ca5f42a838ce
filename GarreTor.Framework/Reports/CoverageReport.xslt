<?xml version="1.0" encoding="utf-8"?>
<!-- The default XSLT of GarreTor reports: turns a report's XML into one HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" encoding="utf-8"/>

  <xsl:variable name="kind" select="/CoverageReport/@kind"/>

  <xsl:template match="/CoverageReport">
    <html>
      <head>
        <title><xsl:value-of select="@type"/> - <xsl:value-of select="@project"/></title>
        <style>
          body { font-family: sans-serif; font-size: 13px; margin: 20px; }
          table { border-collapse: collapse; }
          th, td { border: 1px solid #ccc; padding: 3px 8px; text-align: right; white-space: nowrap; }
          th { background: #456; color: #fff; }
          td.name { text-align: left; }
          .Complete td.name { color: #070; }
          .Partial td.name { color: #570; }
          .Unacceptable td.name, .NotApplicable td.name { color: #a00; }
          .total { font-weight: bold; background: #eef; }
          .bar { display: inline-block; width: 100px; height: 10px; background: #d33; vertical-align: middle; }
          .bar span { display: block; height: 10px; background: #3a3; }
          pre { margin: 0; }
          .visited { background: #cfc; } .unvisited { background: #fcc; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="@type"/> report<xsl:if test="@project != ''">: <xsl:value-of select="@project"/></xsl:if></h1>
        <p>Build <xsl:value-of select="@buildId"/>, <xsl:value-of select="@date"/>; satisfactory coverage <xsl:value-of select="@threshold"/>%</p>
        <xsl:choose>
          <xsl:when test="$kind = 'Trends'">
            <p><xsl:value-of select="@metric"/> by <xsl:value-of select="@level"/></p>
            <table>
              <tr>
                <th>Name</th>
                <xsl:for-each select="Build"><th><xsl:value-of select="@id"/><br/><xsl:value-of select="@date"/></th></xsl:for-each>
              </tr>
              <xsl:for-each select="TrendItem">
                <tr>
                  <td class="name"><xsl:value-of select="@name"/></td>
                  <xsl:for-each select="Value"><td title="{@build}"><xsl:value-of select="@value"/></td></xsl:for-each>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:when>
          <xsl:when test="$kind = 'Diff'">
            <p><xsl:value-of select="@metric"/> by <xsl:value-of select="@level"/>, against the last build of the trend file</p>
            <table>
              <tr><th>Name</th><th>Last build</th><th>Now</th><th>Difference</th></tr>
              <xsl:for-each select="DiffItem">
                <tr>
                  <td class="name"><xsl:value-of select="@name"/></td>
                  <td><xsl:value-of select="@previous"/></td>
                  <td><xsl:value-of select="@current"/></td>
                  <td><xsl:value-of select="@difference"/></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:when>
          <xsl:otherwise>
            <table>
              <tr>
                <th>Name</th>
                <xsl:call-template name="headers"/>
              </tr>
              <tr class="total">
                <td class="name">Total</td>
                <xsl:call-template name="cells"/>
              </tr>
              <xsl:apply-templates select="descendant::*[self::Module or self::Namespace or self::Class or self::Method or self::Document or self::Section]"/>
            </table>
          </xsl:otherwise>
        </xsl:choose>
        <xsl:apply-templates select="Source"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="Module | Namespace | Class | Method | Document">
    <tr class="{@state}">
      <td class="name" style="padding-left: {count(ancestor::*) * 16 - 8}px">
        <xsl:value-of select="name()"/>: <xsl:value-of select="@name"/>
      </td>
      <xsl:call-template name="cells"/>
    </tr>
  </xsl:template>

  <xsl:template match="Section">
    <tr>
      <td class="name" style="padding-left: {count(ancestor::*) * 16 - 8}px" colspan="5">
        Unvisited: line <xsl:value-of select="@startLine"/> column <xsl:value-of select="@startColumn"/>
        to line <xsl:value-of select="@endLine"/> column <xsl:value-of select="@endColumn"/>
      </td>
    </tr>
  </xsl:template>

  <xsl:template match="Source">
    <h2><xsl:value-of select="@name"/></h2>
    <pre>
      <xsl:for-each select="Line">
        <span>
          <xsl:attribute name="class">
            <xsl:choose>
              <xsl:when test="not(@visits)"></xsl:when>
              <xsl:when test="@visits &gt; 0">visited</xsl:when>
              <xsl:otherwise>unvisited</xsl:otherwise>
            </xsl:choose>
          </xsl:attribute>
          <xsl:value-of select="format-number(@number, '0000')"/>
          <xsl:text> </xsl:text>
          <xsl:value-of select="."/>
        </span>
        <xsl:text>&#10;</xsl:text>
      </xsl:for-each>
    </pre>
  </xsl:template>

  <xsl:template name="headers">
    <xsl:if test="$kind = 'Method' or $kind = 'Summary'">
      <th>Method coverage</th><th>Visited methods</th>
    </xsl:if>
    <xsl:if test="$kind != 'Method'">
      <th>Symbol coverage</th><th>Visited points</th><th>Branch coverage</th><th>Visited branches</th>
    </xsl:if>
    <xsl:if test="$kind = 'Summary'">
      <th>Line coverage</th><th>Visited lines</th>
    </xsl:if>
    <th>Max complexity</th>
  </xsl:template>

  <xsl:template name="cells">
    <xsl:if test="$kind = 'Method' or $kind = 'Summary'">
      <td><xsl:call-template name="bar"><xsl:with-param name="value" select="@methodCoverage"/></xsl:call-template></td>
      <td><xsl:value-of select="@visitedMethods"/> / <xsl:value-of select="@methods"/></td>
    </xsl:if>
    <xsl:if test="$kind != 'Method'">
      <td><xsl:call-template name="bar"><xsl:with-param name="value" select="@symbolCoverage"/></xsl:call-template></td>
      <td><xsl:value-of select="@visitedSequencePoints"/> / <xsl:value-of select="@sequencePoints"/></td>
      <td><xsl:value-of select="@branchCoverage"/>%</td>
      <td><xsl:value-of select="@visitedBranchPoints"/> / <xsl:value-of select="@branchPoints"/></td>
    </xsl:if>
    <xsl:if test="$kind = 'Summary'">
      <td><xsl:value-of select="@lineCoverage"/>%</td>
      <td><xsl:value-of select="@visitedLines"/> / <xsl:value-of select="@lines"/></td>
    </xsl:if>
    <td><xsl:value-of select="@maxComplexity"/></td>
  </xsl:template>

  <xsl:template name="bar">
    <xsl:param name="value"/>
    <span class="bar"><span style="width: {$value}%"></span></span>
    <xsl:text> </xsl:text>
    <xsl:value-of select="$value"/>%
  </xsl:template>
</xsl:stylesheet>
