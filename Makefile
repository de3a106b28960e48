# src/ is the web root: pages, Web.config and code-behind, with bin/ under it.
PORT ?= 8080
FCGI_PORT ?= 9080
MCS = mcs -nologo -target:library -r:System.Web -r:System.Data

all: src/bin/AspnetUploadDemo.dll src/Upload

src/bin/Bestcomy.Web.Controls.Upload.dll: stubs/AspnetUpload.cs
	mkdir -p src/bin
	$(MCS) -out:$@ $^

src/bin/AspnetUploadDemo.dll: src/AspnetUploadDemo.cs src/bin/Bestcomy.Web.Controls.Upload.dll
	$(MCS) -r:src/bin/Bestcomy.Web.Controls.Upload.dll -out:$@ src/AspnetUploadDemo.cs

src/Upload:
	mkdir -p $@

run: all
	./serve.sh src $(PORT) $(FCGI_PORT)

test: all
	bash tests/site.sh

clean:
	rm -rf src/bin .serve

.PHONY: all run test clean
