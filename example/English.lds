[General]
name=English
font=DejaVu Sans
size=12
separator=/
RTL=F

[Punctuation]
medial='
diacritics=
footnotes=a b c d e f g
versesegments=a b c
diacriticsfollow=Yes

[Characters]
Chr01=a/A
Chr02=b/B
Chr03=c/C
Chr04=d/D
Chr05=e/E
Chr06=f/F
Chr07=g/G
Chr08=h/H
Chr09=i/I
Chr10=j/J
Chr11=k/K
Chr12=l/L
Chr13=m/M
Chr14=n/N
Chr15=o/O
Chr16=p/P
Chr17=q/Q
Chr18=r/R
Chr19=s/S
Chr20=t/T
Chr21=u/U
Chr22=v/V
Chr23=w/W
Chr24=x/X
Chr25=y/Y
Chr26=z/Z
