<?xml version="1.0" encoding="utf-8"?>
<!--
	Preview view: USFX to a read-only XHTML fragment, with no way back to USFM. It shows the
	paragraphs, chapter and verse numbers (with the ids cv<chapter>_<verse>) and character styles,
	and each note as its caller only; the caller span holds the note's marker, caller and escaped
	content as comments 1-3, which the note tooltip reads.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:ext="urn:extensions" exclude-result-prefixes="ext">
	<xsl:output method="xml" omit-xml-declaration="yes" indent="no" encoding="utf-8"/>
	<xsl:param name="scrTextDir"/>

	<xsl:template match="/usfm">
		<div class="usfm"><xsl:apply-templates/></div>
	</xsl:template>

	<xsl:template match="book">
		<p class="usfm_{@style}"><xsl:value-of select="concat(@id, ' ')"/><xsl:apply-templates/></p>
	</xsl:template>

	<xsl:template match="chapter">
		<p class="usfm_{@style}" id="cv{@number}_0"><xsl:value-of select="@number"/><xsl:apply-templates/></p>
	</xsl:template>

	<xsl:template match="para">
		<p class="usfm_{@style}"><xsl:apply-templates/></p>
	</xsl:template>

	<xsl:template match="verse">
		<span class="usfm_{@style}">
			<xsl:if test="preceding::chapter">
				<xsl:attribute name="id">cv<xsl:value-of select="preceding::chapter[1]/@number"/>_<xsl:value-of select="@number"/></xsl:attribute>
			</xsl:if>
			<xsl:value-of select="@number"/>
			<xsl:apply-templates/>
		</span>
	</xsl:template>

	<xsl:template match="char">
		<span class="usfm_{@style}"><xsl:apply-templates/></span>
	</xsl:template>

	<xsl:template match="note">
		<xsl:variable name="content"><xsl:apply-templates mode="usfm"/></xsl:variable>
		<span class="usfm_{@style}">
			<span class="caller">
				<xsl:choose>
					<xsl:when test="@caller = '+'"><xsl:number level="any" count="note[@caller = '+']" from="chapter" format="a"/></xsl:when>
					<xsl:when test="@caller = ''">*</xsl:when>
					<xsl:otherwise><xsl:value-of select="@caller"/></xsl:otherwise>
				</xsl:choose>
				<xsl:comment><xsl:value-of select="@style"/></xsl:comment>
				<xsl:comment><xsl:value-of select="@caller"/></xsl:comment>
				<xsl:comment><xsl:value-of select="ext:EscapeComment(string($content))"/></xsl:comment>
			</span>
		</span>
	</xsl:template>

	<xsl:template match="figure">
		<span class="usfm_{@style}">[fig]</span>
	</xsl:template>

	<xsl:template match="link">
		<a class="usfm_{@style}" href="{@target}"><xsl:value-of select="@display"/></a>
	</xsl:template>

	<xsl:template match="unmatched"/>

	<xsl:template match="annot">
		<span class="annot_{@style}">
			<xsl:apply-templates/>
			<xsl:if test="@icon"><img src="{@icon}"/></xsl:if>
			<xsl:comment><xsl:value-of select="@id"/></xsl:comment>
		</span>
	</xsl:template>

	<!-- Mode usfm gives the USFM of a note's content. -->
	<xsl:template match="char" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ')"/>
		<xsl:apply-templates mode="usfm"/>
		<xsl:if test="not(@closed = 'false')"><xsl:value-of select="concat('\', @style, '*')"/></xsl:if>
	</xsl:template>

	<xsl:template match="verse" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @number, ' ')"/>
	</xsl:template>

	<xsl:template match="link" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @display, '|', @target, '\', @style, '*')"/>
	</xsl:template>

	<xsl:template match="figure" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @desc, '|', @file, '|', @size, '|', @loc, '|', @copy, '|', @cap, '|', @ref, '\', @style, '*')"/>
	</xsl:template>

	<xsl:template match="unmatched" mode="usfm">
		<xsl:value-of select="concat('\', @marker)"/>
	</xsl:template>
</xsl:stylesheet>
