#!/usr/bin/env bash
# Drives the site with curl as a browser would. Starts it as `make run` does, on ports of its own,
# over a scratch copy of the web root (src/Upload is left as it was), and stops only what it started.
set -u
here=$(cd "$(dirname "$0")/.." && pwd)
port=18081
work=$(mktemp -d)
cp -r "$here/src" "$work/root"
rm -rf "$work/root/Upload" && mkdir "$work/root/Upload"
upload=$work/root/Upload
"$here/serve.sh" "$work/root" $port 19081 > "$work/serve.log" 2>&1 &
server=$!
trap 'kill $server; wait $server; rm -rf "$work"' EXIT
base=http://127.0.0.1:$port
for i in $(seq 60); do
	curl -sf -o /dev/null "$base/download.aspx" && break
	sleep 1
done
passed=0
failed=0
# check NAME: records the status of the command just run
check() {
	if [ $? -eq 0 ]; then
		passed=$((passed + 1)); echo "ok - $1"
	else
		failed=$((failed + 1)); echo "FAIL - $1"
	fi
}
has() { grep -qF -- "$2" <<<"$1"; }
tag() { grep -o "<input[^>]*name=\"$2\"[^>]*>" <<<"$1"; }
# the name as the pages encode it in download links
encoded() { printf %s "$1" | base64 | sed 's/+/%2b/g; s|/|%2f|g; s/=/%3d/g'; }
# the text as the pages write it into HTML
html() { sed "s/&/\&amp;/g; s/'/\&#39;/g" <<<"$1"; }
href() { printf 'href="download.aspx?filename=%s" target="_blank">%s</a>' "$(encoded "$1")" "$(html "$1")"; }
# post URL HTML OPTION ARGS...: posts a page's form back as a browser does, with the __VIEWSTATE and
# __EVENTVALIDATION of HTML (OPTION: --form-string for multipart, else --data-urlencode), and ARGS for curl
post() {
	local url=$1 html=$2 option=$3 field args=()
	shift 3
	for field in __VIEWSTATE __EVENTVALIDATION; do
		args+=("$option" "$field=$(grep -o "id=\"$field\" value=\"[^\"]*" <<<"$html" | cut -d'"' -f4)")
	done
	curl -s "$base/$url" "${args[@]}" "$@"
}
cd "$work"
head -c 300000 /dev/urandom > "big file.bin"
printf 'first file\n' > a.txt
b="Tom & Jerry's.txt"
printf 'second file, longer\n' > "$b"

page=$(curl -s "$base/download.aspx?filename=$(encoded missing.txt)")
has "$page" "Error : "; check "download.aspx: a name that isn't there answers the handler's error"

page=$(post SingleUpload.aspx "$(curl -s "$base/SingleUpload.aspx")" --form-string -F "file1=@big file.bin" \
	--form-string "box_descript=a < b & c" --form-string btn_upload=Upload)
has "$page" "<a $(href "big file.bin")&nbsp;[300,000&nbsp;Bytes]<br><strong>Dscription:</strong>&nbsp;&nbsp;a &lt; b &amp; c<br>" &&
	cmp -s "big file.bin" "$upload/big file.bin" && [ "$(curl -s -o /dev/null -w %{http_code} "$base/Upload/big%20file.bin")" = 403 ]
check "SingleUpload: saves the file, which Upload doesn't serve, and links it with its size and description"
page=$(post SingleUpload.aspx "$(curl -s "$base/SingleUpload.aspx")" --form-string -F 'file1=@/dev/null;filename=""' \
	--form-string "box_descript=none" --form-string btn_upload=Upload)
has "$page" 'name="btn_upload"' && ! has "$page" 'class="entry"'; check "SingleUpload: no file chosen, no result"

form=$(curl -s "$base/MultipleUpload.aspx")
id=$(grep -o "ProgressBar.aspx?UploadID=[0-9a-f]*" <<<"$form" | head -1 | cut -d= -f2)
page=$(curl -s -i "$base/ProgressBar.aspx?UploadID=$id")
[ -n "$id" ] && has "$page" $'Refresh: 3\r' && has "$page" '<span id="txt_progressinfo">Pending</span>'
check "ProgressBar: the Upload button's UploadID is pending"
page=$(post "MultipleUpload.aspx?UploadID=$id" "$form" --form-string -F file1=@a.txt -F 'file1=@/dev/null;filename=""' \
	-F "file1=@$b" --form-string "box_descript=two files & no third" --form-string btn_upload=Upload)
has "$page" "<ul><li><a $(href a.txt)&nbsp;[11&nbsp;Bytes]</li><li><a $(href "$b")&nbsp;[20&nbsp;Bytes]</li></ul></div><p><strong>Description:</strong>&nbsp;two files &amp; no third</p>" &&
	cmp -s a.txt "$upload/a.txt" && cmp -s "$b" "$upload/$b"
check "MultipleUpload: saves the chosen files and lists each with its size, and the description"
page=$(post MultipleUpload.aspx "$form" --form-string -F file1=@a.txt --form-string btn_upload=Upload)
has "$page" "Please enter a description."; check "MultipleUpload: an empty description shows the validator's message"

page=$(curl -s "$base/ProgressBar.aspx?UploadID=$id")
has "$page" "2 file(s) uploaded successfully!" && grep -Eq 'txt_speed">[0-9.]+ (Bytes|KB|MB|GB)/Sec<' <<<"$page" &&
	has "$page" "width:100%" && ! tag "$page" btn_ok | grep -q disabled
check "ProgressBar: the upload completed, with its speed and OK enabled"
has "$(curl -s "$base/ProgressBar.aspx?UploadID=unknown")" "<script>window.opener=self;window.close();</script>"
check "ProgressBar: an unknown UploadID closes the window"
id=$(grep -o "ProgressBar.aspx?UploadID=[0-9a-f]*" <<<"$(curl -s "$base/MultipleUpload.aspx")" | head -1 | cut -d= -f2)
page=$(post "ProgressBar.aspx?UploadID=$id" "$(curl -s "$base/ProgressBar.aspx?UploadID=$id")" --data-urlencode \
	--data-urlencode btn_cancle=Cancel)
tag "$page" btn_cancle | grep -q disabled && has "$(curl -s "$base/ProgressBar.aspx?UploadID=$id")" "window.close();</script>"
check "ProgressBar: Cancel disables itself and forgets the upload"

list=$(curl -s "$base/FileList.aspx")
has "$list" "$(href a.txt)" && has "$list" "$(href "$b")" && has "$list" "$(href "big file.bin")" &&
	has "$list" "[300,000&nbsp;Bytes]" && has "$list" "[20&nbsp;Bytes]"
check "FileList: lists the uploaded files with their sizes and download links"
target=$(grep -o "delete file &quot;Tom &amp; Jerry\\\\u0027s.txt&quot;[^>]*__doPostBack(&#39;[^&]*" <<<"$list" | sed 's/.*(&#39;//')
page=$(post FileList.aspx "$list" --data-urlencode --data-urlencode "__EVENTTARGET=$target" --data-urlencode "__EVENTARGUMENT=")
[ -n "$target" ] && [ ! -e "$upload/$b" ] && ! has "$page" "$(href "$b")" && [ -e "$upload/a.txt" ] && has "$page" "$(href a.txt)"
check "FileList: Delete removes that file from the folder and the list, and no other"

curl -s -D headers -o got "$base/download.aspx?filename=$(encoded "big file.bin")"
cmp -s got "big file.bin" && grep -q "^Content-Disposition: attachment" headers
check "download.aspx: sends the file's bytes as an attachment"
curl -s -D headers -o got -H "Range: bytes=6-" "$base/download.aspx?filename=$(encoded a.txt)"
grep -q "^HTTP/1.1 206" headers && grep -q "^Content-Range: bytes 6-10/11" headers && tail -c +7 a.txt | cmp -s - got &&
	curl -s -D headers -o got -H "Range: bytes=0-4" "$base/download.aspx?filename=$(encoded a.txt)" &&
	grep -q "^Content-Range: bytes 0-4/11" headers && [ "$(cat got)" = first ]
check "download.aspx: resumes from a Range, and sends a Range with an end"

echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
