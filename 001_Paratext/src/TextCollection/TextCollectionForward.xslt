<?xml version="1.0" encoding="utf-8"?>
<!--
	Text collection: the resources of TextCollectionControl (one resource a text, with its name,
	the reference in its versification, its alignment, and the verse in its font) to an XHTML
	table, one row a text. Row N has the id itemN; the text's name is a link to select:N, which
	shows that text in full.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" indent="no" encoding="utf-8"/>

	<xsl:template match="/resources">
		<table class="resources"><xsl:apply-templates select="resource"/></table>
	</xsl:template>

	<xsl:template match="resource">
		<xsl:variable name="n" select="count(preceding-sibling::resource)"/>
		<tr id="item{$n}" class="resource">
			<td class="abbrev"><a href="select:{$n}"><xsl:value-of select="@abbrev"/></a></td>
			<td class="verseref"><xsl:value-of select="@verseref"/></td>
			<td class="versetext" align="{@align}" style="font-family: '{versetext/@fontname}'; font-size: {versetext/@fontsize}pt">
				<xsl:value-of select="versetext"/>
			</td>
		</tr>
	</xsl:template>
</xsl:stylesheet>
