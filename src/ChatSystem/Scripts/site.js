// Posts a form in the background: an answer that is a script runs, any other answer goes to done(text).
function postForm(form, done) {
    fetch(form.action, { method: 'POST', body: new FormData(form), credentials: 'same-origin',
        headers: { 'X-Requested-With': 'XMLHttpRequest' } })
        .then(function (r) {
            return r.text().then(function (t) {
                if ((r.headers.get('Content-Type') || '').indexOf('javascript') >= 0) eval(t);
                else if (done) done(t);
            });
        });
    return false;
}
